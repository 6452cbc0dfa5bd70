/*
 * Keeps a 32-bit address as an int whose low byte is the first dotted number. ToString and Parse
 * convert between that int and a four-part dotted string, and native calls receive the raw int
 * through Address.
 */
using System;



namespace PRIROLOR.BasicEnv.Communication

{

	public sealed class UsbAddress

	{

		int address;



		internal UsbAddress(int address)

		{

			this.address = address;

		}



		internal int Address

		{

			get {return this.address;}

		}



		public override string ToString()

		{

			return (address & 0xff) + "." + ((address >> 8) & 0xff) + "." + ((address >> 16) & 0xff) + "." + ((address >> 24) & 0xff);

		}



		public static UsbAddress Parse(string usbString)

		{

			string[] numbers = usbString.Split('.');

			if(numbers.Length != 4)

				throw new ArgumentException("Invalid string passed to UsbAddress.Parse (was " + usbString + ")");



			try

			{

				byte n0 = Convert.ToByte(numbers[0]);

				byte n1 = Convert.ToByte(numbers[1]);

				byte n2 = Convert.ToByte(numbers[2]);

				byte n3 = Convert.ToByte(numbers[3]);

				return new UsbAddress(n0 + (n1 << 8) + (n2 << 16) + (n3 << 24));

			}

			catch(System.FormatException)

			{

				throw new ArgumentException("Invalid string passed to UsbAddress.Parse (was " + usbString + ")");

			}

			catch(System.OverflowException)

			{

				throw new ArgumentException("Invalid string passed to UsbAddress.Parse (was " + usbString + ")");

			}

		}

	}

}

using System;
using System.Collections;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Data;

//All memory allocated using Memory.Malloc should be freed using Memory.Free to prevent memory leaks!

namespace PRIROLOR.Platform.SignalAnalysis
{
	/// <summary>
	/// Summary description for Memory.
	/// </summary>
	public class Memory
	{
		private static FunctionsBaseImpl functionsImpl;
		/// <summary>
		/// This maps a DataType to the native allocator for its element size.
		/// </summary>
		private static Hashtable mallocFunctions;
		static Memory()
		{
			functionsImpl = Factory.FunctionsImpl;
			CreateTables();
		}

		/// <summary>
		/// Create lookup tables here, if you need any
		/// </summary>
		private static void CreateTables()
		{
			mallocFunctions = new Hashtable();
			mallocFunctions.Add(DataType.Short, new MallocDelegate(functionsImpl.Malloc_16s));
			mallocFunctions.Add(DataType.Int, new MallocDelegate(functionsImpl.Malloc_32s));
			mallocFunctions.Add(DataType.Float, new MallocDelegate(functionsImpl.Malloc_32f));
			mallocFunctions.Add(DataType.ComplexFloat, new MallocDelegate(functionsImpl.Malloc_32fc));
			mallocFunctions.Add(DataType.Double, new MallocDelegate(functionsImpl.Malloc_64f));
			mallocFunctions.Add(DataType.Long, new MallocDelegate(functionsImpl.Malloc_64s));
		}

		/// <summary>
		/// This is a static class. Lets prevent instantiation of new objects!
		/// </summary>
		private Memory()
		{
		}

		/// <summary>
		/// CopyMemory copies Length bytes directly from Kernel32, without going through the native
		/// engine.
		/// </summary>
		[System.CLSCompliant(false)]
		[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
		unsafe public static extern void CopyMemory(byte* Destination, byte* Source, int Length);

		/// <summary>
		/// Allocate space for n number of elements.
		/// </summary>
		/// <param name="dataType">DataType to allocate</param>
		/// <param name="n">number of elements</param>
		/// <returns>IntPtr referencing the allocated memory</returns>
		public static IntPtr Malloc(DataType dataType, int n)
		{
			// Hashtable returns null for a missing key, and the check below turns that into
			// NotImplementedException.
			MallocDelegate Function = (MallocDelegate) mallocFunctions[dataType];
			if (Function == null)
			{
				throw new System.NotImplementedException("DataType." + dataType.ToString() + " not recognized");
			}
			IntPtr res = Function(n);
			// A zero pointer from the allocator means the allocation failed, and it is raised here
			// instead of being returned.
			if (res == IntPtr.Zero)
			{
				String errorMsg = "Could not allocate "+n+" elements of type DataType."+ dataType.ToString();
				throw new OutOfMemoryException(errorMsg);
			}
			return res;
		}

		/// <summary>
		/// Allocate space for n number of 32 bit pointers.
		/// </summary>
		/// <param name="n">number of elements</param>
		/// <returns>IntPtr referencing the allocated memory</returns>
		public static IntPtr MallocPointer(int n)
		{
			// This allocates with the Int32 allocator, so each slot is four bytes wide.
			return Malloc(DataType.Int, n);
		}

		/// <summary>
		/// Free previously allocated memory.
		/// </summary>
		/// <param name="p">pointer to memory</param>
		public static void Free(IntPtr p)
		{
			// Free only memory that came from Malloc here, so the same native engine releases what
			// it allocated.
			functionsImpl.Free(p);
		}

		/// <summary>
		/// Copies a number of bytes from a source to a destination, as specified.
		/// </summary>
		/// <param name="dst">Pointer to destination</param>
		/// <param name="src"> Pointer to source buffer that contains values.</param>
		/// <param name="len"> Length in bytes</param>
		[System.CLSCompliant(false)]
		unsafe public static void Memcpy(Byte* dst, Byte* src, int len)
		{
			functionsImpl.Memcpy(dst, src, len);
		}
	}
	
}

/*
 * Builds the board information for one instrument when it is constructed. SlmGeneration chooses
 * the reader: PcbInfo2270 through the uLan driver before G4, and PcbInfo2271 from G4 on. Four
 * boards are read once and cached by Pcb index. Tender is read fresh on each indexer access, using
 * the same generation rule.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.BasicEnv.Hardware
{
	class PcbInfoCollection : IPcbInfoCollection
	{
		[DllImport("uLan2270Driver.dll", SetLastError=true)]
		private static extern int Init2270ulan();

		[DllImport("uLan2270Driver.dll", SetLastError=true)]
		private static extern int DeInit2270ulan();

		private IPcbInfo[] pcbInfos;
		private SlmGeneration instrumentGeneration;

		public PcbInfoCollection()
		{
			instrumentGeneration = SystemInfoFactory.CreateSystemInfo().SlmGeneration;

			// The array has five slots, but only Pda, Frontend, Display and CameraMic are filled
			// here. Tender is served separately by the indexer.
			pcbInfos = new IPcbInfo[5];
			if (instrumentGeneration < SlmGeneration.G4)
			{
				// The uLan driver is opened only around the readers' construction. Each
				// PcbInfo2270 copies its data in its constructor, so the readers stay usable after
				// DeInit2270ulan.
				Init2270ulan();
				{
					pcbInfos[(int)Pcb.Pda] = new PcbInfo2270(Pcb.Pda);
					pcbInfos[(int)Pcb.Frontend] = new PcbInfo2270(Pcb.Frontend);
					pcbInfos[(int)Pcb.Display] = new PcbInfo2270(Pcb.Display);
					pcbInfos[(int)Pcb.CameraMic] = new PcbInfo2270(Pcb.CameraMic);
				}
				DeInit2270ulan();
			}
			else
			{
				pcbInfos[(int)Pcb.Pda] = new PcbInfo2271(Pcb.Pda);
				pcbInfos[(int)Pcb.Frontend] = new PcbInfo2271(Pcb.Frontend);
				pcbInfos[(int)Pcb.Display] = new PcbInfo2271(Pcb.Display);
				pcbInfos[(int)Pcb.CameraMic] = new PcbInfo2271(Pcb.CameraMic);
			}
		}

		public IPcbInfo this[Pcb pcb]
		{
			get
			{
				if (pcb == Pcb.Tender)
				{
					// As in the constructor, G4 and later use the 2271 reader; earlier
					// generations use the uLan path.
					if (instrumentGeneration >= SlmGeneration.G4)
					{
						return new PcbInfo2271(Pcb.Tender);
					}
					else
					{
						// The driver is opened and closed around this single read, so every Tender
						// access costs a full init and deinit cycle.
						Init2270ulan();
						PcbInfo2270 tender = new PcbInfo2270(Pcb.Tender);
						DeInit2270ulan();
						return tender;
					}
				}
				else
				{
					// Boards other than Tender come from the array cached in the constructor, so
					// repeated calls return the same object.
					return pcbInfos[(int)pcb];
				}
			}
		}
	}
}

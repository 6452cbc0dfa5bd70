/*
 * Enumerates the nodes on the line and reads their identification data. Setting Actuator then
 * drives a switch node, but only when both a switch node and an actuator node are found; the
 * actuator must be model 4184, version letter A, manufacturer BK. FindIDs collects node IDs into
 * nodeIDs and calls Find4184IDs for each one. Find4184IDs classifies a node by the first two
 * characters of its ID and, for single-page nodes, reads and decodes the ID fields into IDS. The
 * Actuator setter resets IDS, runs this search and calls UpdateSwitch, and any exception leaves
 * Actuator false.
 */
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for teds4184A.
	/// </summary>
	internal class Teds4184A: Teds
	{
        /// <summary>
        /// Caps both the number of IDs stored and the number of query passes in FindIDs. It is also
        /// passed as the hold-line duration, where 10 falls into the code for 32 or less.
        /// </summary>
        const int noOfNoteIDs = 10;
        private bool actuator;

        string[] nodeIDs;

        /// <summary>
        /// Valid is set only when classification or decoding succeeds, and Switch marks nodes of
        /// the switch family.
        /// </summary>
        private struct IDType {
            public long Manufacture;
            public long ModelNumber;
            public string VersionLetter;
            public long VersionNumber;
            public long SerialNo;
            public bool Valid;
            public string NodeID;
            public bool Switch;
        };

        IDType[] IDS;

        public Teds4184A(IFrontendWrapper setupInterface) : base(setupInterface)
        {
            nodeFamily = NodeFamily.DSNone;
            nodeIDs = new string[noOfNoteIDs];
            IDS = new IDType[noOfNoteIDs];
            actuator = false;
        }

        private void ReadDS243X(ref RawBufType rawBuf) 
        {
            // The page geometry must match SetRawBufferSize. After the node is selected, two bytes
            // are sent and then the pages are read from byte 0; Read reports whether the selection
            // succeeded.
            rawBuf.PageSize = 32;
            if (nodeFamily == NodeFamily.DS2430)
            {
                rawBuf.NoOfPages = 1;
            }
            else
            {
                rawBuf.NoOfPages = 4;
            }

            rawBuf.CRCOK = false;

            if (uLanSelectNodeAccess(rawBuf.ID))
            {
                uLanTouchByte(0xF0);
                uLanTouchByte(0x00);
                uLanTouchBuffer(ref rawBuf, 0, rawBuf.PageSize * rawBuf.NoOfPages);
                rawBuf.Read = true;
            }
            else
            {
                rawBuf.Read = false;
            }
        }


        private bool Find4184IDs(string nodeID, ref IDType idData)
        {
            // Both buffers are sized for four 32-byte pages plus 20 spare bytes, and the bit
            // buffer has eight entries per byte.
            BufferType bitByteBuf = new BufferType(32 * 4 + 20, 32 * 4 * 8 + 20 * 8);
            RawBufType rawBuf = new RawBufType(32 * 4 + 20);

            // The family comes from the first two ID characters: "14" means a single-page node,
            // "12" means a switch, and anything else is rejected. nodeFamily is a shared field, so
            // it stays set to the family of the last node examined.
            idData.Valid = false;

            // looking for 2430 or 2406 ids
            if (nodeID[0] == '1' && nodeID[1] == '4')
            {
                nodeFamily = NodeFamily.DS2430;
            }
            else if (nodeID[0] == '1' && nodeID[1] == '2')
            {
                nodeFamily = NodeFamily.DS2406;
           }
            else
            {
                nodeFamily = NodeFamily.DSNone;
                bitByteBuf.State = BufStates.NotDS2430;
                return false;
            }

            rawBuf.ID = nodeID;
            idData.NodeID = nodeID;
            // Switch nodes are never read; they are marked valid and returned at once.
            if (nodeFamily == NodeFamily.DS2406)
            {
                idData.Valid = true;
                idData.Switch = true;
                return true;
            }
            
            ReadDS243X(ref rawBuf);
            RawBuffer2Buffer(ref rawBuf, ref bitByteBuf);
            // A sum-check failure returns with Valid still false.
            if (bitByteBuf.State == BufStates.CRCError)
                return false;
            
            // The fields are read lowest bit first from bit 0: 12-bit manufacturer, 16-bit model,
            // 5-bit version letter, 6-bit version number and 25-bit serial, 64 bits in all.
            int startPos=0;
            int noOfBits=12;
            idData.Manufacture = Bits2Val(bitByteBuf, startPos, noOfBits);
            startPos+=noOfBits;
            noOfBits=16;
            idData.ModelNumber = Bits2Val(bitByteBuf, startPos, noOfBits);
            startPos+=noOfBits;
            noOfBits=5;
            int theVal = (int)Bits2Val(bitByteBuf, startPos, noOfBits);
            idData.VersionLetter = Chr5ToAscii(theVal);
            startPos+=noOfBits;
            noOfBits=6;
            idData.VersionNumber = Bits2Val(bitByteBuf, startPos, noOfBits);
            startPos+=noOfBits;
            noOfBits=25;
            idData.SerialNo = Bits2Val(bitByteBuf, startPos, noOfBits);
            idData.Valid = true;
            return true;
        }

		public virtual bool Actuator
		{
            get
            {
                return actuator;
            }
            set 
            {
                // The value is stored before the search, so it stands even when no nodes are
                // found; only an exception reverts it to false.
                actuator = value;
                try 
                {
                    ResetIDS();
                    int actuatorInstr = -1;
                    int switchInstr = -1;
                    FindIDs();
                    // Records the latest actuator index and latest switch index, and stops as soon
                    // as both are known.
                    for (int i = 0; i < IDS.Length; i++)
                    {
                        if (IDS[i].Valid && IDS[i].ModelNumber == 4184 && IDS[i].VersionLetter == "A" && IDS[i].Manufacture == (int)Manufacurer.BK)
                        {
                            actuatorInstr = i;
                        }
                        else if (IDS[i].Valid && (IDS[i].Switch == true))
                        {
                            switchInstr = i;
                        }

                        if (switchInstr != -1 && actuatorInstr != -1)
                        {
                            break;               // we're done if we have both
                        }
                    }

                    if (switchInstr != -1 && actuatorInstr != -1)
                    {
                        // True selects table entry (1,0) in UpdateSwitch and false selects (0,1).
                        if (actuator)
                        {
                            UpdateSwitch(IDS[switchInstr].NodeID, 1, 0);
                        }
                        else
                        {
                            UpdateSwitch(IDS[switchInstr].NodeID, 0, 1);
                        }
                    }

                }
                catch
                {
                    actuator = false;
                }
            }
        }

        public void ClearActuator()
        {
            actuator = false;
        }

		private void FindIDs()
		{
			// This local shadows the base field noOfIDs, which stays 0.
			int noOfIDs=0;
			string rxStr;

			int findCnt = noOfNoteIDs;
			do
			{
				findCnt--;
				// Every pass sends the same query. "8004" at character 2 triggers a hold-line,
				// "800081010008" at character 2 ends the search, and a reply starting "0E80"
				// carries a node ID from character 14 on. The loop also stops on an empty reply,
				// after ten stored IDs or after ten passes.
				string txStr = "8081000085";
				rxStr = TxRxuLan(txStr);

				if (FindInString(rxStr, 2,"8004"))
				{
					uLanHoldLine(noOfNoteIDs);
				}
				if (FindInString(rxStr, 2,"800081010008"))				
					break;

				//Test for ID found
				if (FindInString(rxStr, 0,"0E80"))
				{
					nodeIDs[noOfIDs] = rxStr.Substring(14);
					noOfIDs++;
				}

			}
            while (rxStr.Length > 0 && noOfIDs < noOfNoteIDs && findCnt > 0);
		
			if (noOfIDs>0)
			{
				// IDS entries line up with nodeIDs by index; entries beyond the count found keep
				// their reset defaults with Valid false.
				for (int i=0; i<noOfIDs; i++)
					Find4184IDs(nodeIDs[i], ref IDS[i]);
			}
		}

		private void ResetIDS()
		{
			// Fresh default structs clear the Valid and Switch flags left over from a previous
			// search.
			for (int i=0;i<IDS.Length;i++) IDS[i] = new IDType();
		}

        ~Teds4184A()
        {
            // The finalizer passes false, which does nothing in this class.
            Dispose(false);
        }
        protected override void Dispose(bool disposing)
        {
            // Only the disposing path forwards to the base class, which clears the interface
            // reference.
            if (disposing)
            {
                base.Dispose(disposing);
            }
        }

	}
}

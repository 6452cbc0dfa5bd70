using System;
using System.IO;
using System.Threading;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.BasicEnv.Application;

namespace DiskPerformance
{
	public enum FileStreamSelector
	{
		SystemIOFileStream,
		FileStreamWin32  
	}

    /// <summary>
    /// Summary description for DiskPerformanceToolsCs.
    /// </summary>
    public static class DiskPerformanceToolsCs
	{
		/// <summary>
		/// Shared static state: it is set on every WriteUntillDiskFull call, so concurrent calls
		/// with different selectors can change each other's file names.
		/// </summary>
		private static string testFileNameStart = "";
        /// <summary>
        /// Logs FAT version and sectors per cluster; returns false and logs one line if either
        /// query returns 0.
        /// </summary>
        public static bool LogPartitionParameters(string volume)
        {
            int fatVersion = 0;
            int sectorsPerCluster = 0;

			if(DiskToolsWrapper.GetFatVersion(volume,out fatVersion) == 0 || 
				DiskToolsWrapper.GetSectorsPerCluster(volume,out sectorsPerCluster) == 0	)			
			{
                DiskPerformanceToolsCppWrapper.Log("Could not obtain partition parameters\r\n");
                return false;
            }
            
            DiskPerformanceToolsCppWrapper.Log("FAT= FAT" + fatVersion +"\r\n");
            DiskPerformanceToolsCppWrapper.Log("Sectors Per Cluster = "+sectorsPerCluster+ "\r\n");
            return true;
        }

        /// <summary>
        /// Sleeps until TickCount reaches the next multiple of 1000 ms, a value from 0 to 999.
        /// </summary>
        private static void WaitForNextSecond()
        {
            int sleep = (1000 - ((Environment.TickCount % 1000) + 1000) % 1000) % 1000;
            DiskPerformanceToolsCppWrapper.Log("Sleep("+sleep+"\r\n");
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(sleep);
        }

        /// <summary>
        /// Deletes indexes 0..lastFileIndex; with -1 nothing is deleted. Each failure is caught per
        /// file, so the remaining files are still attempted.
        /// </summary>
        private static void DeleteTestFiles(string path, int lastFileIndex, bool log)
        {
            int deleted=0;
            if (log)
            {
                DiskPerformanceToolsCppWrapper.Log("DeleteTestFiles+\r\n");
            }
            for (int i=0;i<=lastFileIndex;i++)
            {
                string name = ConstructTestFileName(path,i);
                try
                {
                    System.IO.File.Delete(name);
                    deleted++;
                    if (log)
                    {
                        DiskPerformanceToolsCppWrapper.Log("Deleted "+name+"\r\n");
                    }
                }
                catch(Exception e)
                {
                    if (log)
                    {
                        DiskPerformanceToolsCppWrapper.Log("Failed to delete "+ name+ "\r\n");
                        DiskPerformanceToolsCppWrapper.Log("Message: "+e.Message+ "\r\n");
                    }
                }
            }
            DiskPerformanceToolsCppWrapper.Log("Deleted "+deleted+" testfiles\r\n");
            if (log)
            {
                DiskPerformanceToolsCppWrapper.Log("DeleteTestFiles-\r\n");
            }
        }
        /// <summary>
        /// A negative index gives the wildcard name "prefix*", used as the log name; a non-negative
        /// one gives "prefix" plus the index.
        /// </summary>
        private static string ConstructTestFileName(string path, int i)
        {
            string filename= testFileNameStart;
            //distinguish the wildcards filename and the logfile
            if (i>=0)
            {
                return path +   filename + i;	
            }
            else
            {
                return path +   filename+"*";	
            }
        }

        /// <summary>
        /// Returns 1 on completion and 0 on any abort; test files are deleted on every abort after
        /// the files are opened.
        /// </summary>
        public static int WriteUntillDiskFull(string signature,
            string kindOfTest,
            string path,
            int bufferSize,
            int logIntervals,
            int repeats,
            int flushAfterWrite,
            int split,
            int waitForNextSecond,
            int diskUsagePercentage, FileStreamSelector fileStreamSelector)													  
        {		
			int terminatedByUser = 0;
            int lastFileIndex = -1;

			switch(fileStreamSelector)
			{
				case FileStreamSelector.FileStreamWin32:
					testFileNameStart = "FSWin32.";
					break;
				case FileStreamSelector.SystemIOFileStream:
					testFileNameStart = "SysIOFS.";
					break;
			}
			string logName = ConstructTestFileName(path,-1);

            if (DiskPerformanceToolsCppWrapper.LogTestEntryInfo(signature,kindOfTest,logName,"WriteUntillDiskFull", fileStreamSelector.ToString()) == 0)
            {
                return 0;
            }

			bool testruns = true;

			// first allocate the buffer we are going to use
			byte[] buffer = new byte[bufferSize];

			if (buffer ==null)
			{
				DiskPerformanceToolsCppWrapper.Log("Could not allocate "+bufferSize+" bytes\r\n");
				return 0;
			}

			// next initialize the buffer 
			for (int i=0;i<bufferSize;i++)
			{
				buffer[i]=(byte)0xAA;
			}

			//log the test parameters and test environment
			DiskPerformanceToolsCppWrapper.LogTestParameters(signature,bufferSize,logIntervals,repeats,flushAfterWrite,split);
            long frequency = 0;

            Time.QueryPerformanceFrequency(ref frequency);

            long freeBytesAvailableToCaller = 0;
            long totalNumberOfBytes = 0;
            long totalNumberOfFreeBytes = 0;

            long startCount = 0;
            long stopCount = 0;

            float totalTime=0;
            float repeatTime=0;
            float time;

            long totalSize = 0;

            bool rtnBool;

            long numberOfBuffers;
            int numberOfBuffersPerLogInterval;
            int numberOfBuffersInLastLogInterval;

            Stream fileStream = null;

            for (int repeat=0;repeat<repeats; repeat++)
            {
                // the number of available bytes on the device, used to calculate the number of buffers to write
                rtnBool = SystemInfo.GetDiskFreeSpaceEx(path,ref freeBytesAvailableToCaller,ref totalNumberOfBytes,ref totalNumberOfFreeBytes);
            
                if(rtnBool == false)
                {
                    DiskPerformanceToolsCppWrapper.WarnOn0Returned("GetDiskFreeSpaceEx",0);
                    return 0;
                }

                // use the requested percentage of the free space and take a small margin, about 100k
                freeBytesAvailableToCaller/=100;
                freeBytesAvailableToCaller *= diskUsagePercentage;
                freeBytesAvailableToCaller -=102400;

                DiskPerformanceToolsCppWrapper.LogKBytesAvailable(signature,(int)(freeBytesAvailableToCaller / 1024));

                // this is the number of buffers we will write in total
                numberOfBuffers = freeBytesAvailableToCaller / bufferSize;
                // Example: 1000 buffers over 32 intervals gives 31 per interval with 8 left over.
                numberOfBuffersPerLogInterval = (int) (numberOfBuffers / logIntervals);
                numberOfBuffersInLastLogInterval = (int) (numberOfBuffers % logIntervals);

                DiskPerformanceToolsCppWrapper.logSizeTimeSpeedMBLeftHeader(signature);

                for (int i=0;i<=logIntervals-1; i++)
                {
                    // i never reaches logIntervals inside this loop, so the remainder buffers are
                    // never written.
                    if (i==logIntervals)
                    {
                        numberOfBuffersPerLogInterval=numberOfBuffersInLastLogInterval;
                    }

                    // make up the name of the testfile to be used
                    string fileName="";

                    // if we are about to split the data, we are to open a new filestream for each logInterval.
                    // else we just continue writing to the same testFile-> thus only the first time we open
                    // a new file
                    if  (split!=0 || i==0 )
                    {
                        fileName = ConstructTestFileName(path,i);

                        try
                        {
                            switch(fileStreamSelector)
                            {
                                case FileStreamSelector.SystemIOFileStream:
                                    fileStream = new FileStream(fileName,FileMode.Create,FileAccess.ReadWrite,FileShare.Read,bufferSize);
                                    break;
                                case FileStreamSelector.FileStreamWin32:
                                    fileStream = new FileStreamWin32(fileName,FileMode.Create,FileAccess.ReadWrite,FileShare.Read,bufferSize);
                                    break;
                                default:
                                    fileStream = null;
                                    break;
                            }
                        }
                        catch(Exception e)
                        {
                            DiskPerformanceToolsCppWrapper.Log("Exception thrown creating Filestream\r\n"+
                                "for file "+fileName+
                                "\r\nMessage: "+e.Message+"\r\n");
                            fileStream = null;
                        }

                        if (fileStream == null)
                        {
                            DiskPerformanceToolsCppWrapper.WarnOn0Returned("CreateFile",0);

                            //remove the testfiles we created
                            DeleteTestFiles(path, lastFileIndex, true);

                            //write the assumedly full logfile to the card
                            DiskPerformanceToolsCppWrapper.SaveResults(null);
                            return 0;
                        }

                        // Tracks the highest file index that was created, so cleanup deletes only
                        // those files.
                        lastFileIndex = i;
                    }

                    // write towards the log buffer
                    for (int j=0; j<numberOfBuffersPerLogInterval; j++)
                    {
                        // a sleep inn accordance to 1000 mod TickCount
                        if (waitForNextSecond!=0)
                        {
                            WaitForNextSecond();
                        }

                        try
                        {
                            // The timed span covers Write and, when enabled, Flush, but not the
                            // wait or the termination check.
                            Time.QueryPerformanceCounter(ref startCount);
                            fileStream.Write(buffer,0,bufferSize);
                            if (flushAfterWrite!=0)
                            {
                                fileStream.Flush();
                            }
                            Time.QueryPerformanceCounter(ref stopCount);
                        }
                        catch(IOException e)
                        {
                            DiskPerformanceToolsCppWrapper.Log("IO exception in WriteUntillDiskFull\r\nMessage= "+e.Message+"\r\nFile= "+
                                fileName+"\r\nWriteUntillDiskFull cancelled\r\n");

                            DiskPerformanceToolsCppWrapper.Log("Failed after "+i+" of "+logIntervals+" loops\r\n");
                            DiskPerformanceToolsCppWrapper.Log("Failed after "+j+" of "+numberOfBuffersPerLogInterval+" writes\r\n");

                            DiskPerformanceToolsCppWrapper.LogGetDiskFreeSpaceEx(path);

                            //write the assumedly full logfile to the card
                            DiskPerformanceToolsCppWrapper.SaveResults(null);

                            testruns = false;
                        }

                        // check if we are to quit
                        terminatedByUser = DiskPerformanceToolsCppWrapper.TerminatedByUser();

                        if (terminatedByUser!=0)
                        {
                            // record the results to the log-file
                            DiskPerformanceToolsCppWrapper.Log("Test terminated by user.\r\n");
                        }

                        // if any  condition was we abort the test and close the files
                        if (!testruns || terminatedByUser!=0)
                        {
                            DiskPerformanceToolsCppWrapper.Log("Closing fileStream. Please wait!\r\n");
                            try
                            {
                                fileStream.Close();
                            }
                            catch (IOException e)
                            {
                                DiskPerformanceToolsCppWrapper.Log("IO Exception while closing fileStream\r\nMessage= "+ e.Message+"\r\n");						
                            }

                            //remove the testfiles we created
                            DeleteTestFiles(path, lastFileIndex, true);

                            //write the assumedly full logfile to the card
                            DiskPerformanceToolsCppWrapper.SaveResults(null);
                            return 0;
                        }
                        // the qpc-timer is upated in ticks, and must be converted to seconds using its counter-frequency

                        time = ((float)(stopCount - startCount)) / ((float)frequency);

                        DiskPerformanceToolsCppWrapper.LogWriteSpeed(time,bufferSize);

                        // record the time penalty, but only if the write operation was succesfull
                        totalTime+=time;
                        totalSize+=bufferSize;

                    }

                    // if we survived until here, the disk is not full and write operation sucessfull
                    // so now we log the interval together with the remaining available space
                    rtnBool = SystemInfo.GetDiskFreeSpaceEx(path,ref freeBytesAvailableToCaller,ref totalNumberOfBytes,ref totalNumberOfFreeBytes);
                    if (rtnBool == false)
                    {
                        DiskPerformanceToolsCppWrapper.WarnOn0Returned("GetDiskFreeSpaceEx",0);
                    }

                    // If GetDiskFreeSpaceEx failed, the previous free value is logged again.
                    int free = (int)(freeBytesAvailableToCaller / 1024);

                    if  (numberOfBuffersPerLogInterval>0)
                    {
                        DiskPerformanceToolsCppWrapper.logSizeTimeSpeedLeft(signature,bufferSize,numberOfBuffersPerLogInterval,totalTime,free);
                    }

                    // accumulate and reset the interval time
                    repeatTime += totalTime;
                    totalTime = 0;

                    // check for finishing testrun
                    if (split!=0 || i==logIntervals-1)
                    {
                        fileStream.Close();
                    }
                }// for(int i=0;i<logIntervails;i++)

                // now log total  data here
                if (repeats>=1)
                {
                    DiskPerformanceToolsCppWrapper.logTotals(signature,totalSize,repeatTime);
                    repeatTime = 0;
                    totalSize = 0;
                }

                // remove files that may remain since the diskspace left was less than a full log interval
                DeleteTestFiles(path,lastFileIndex,false);
            } // for(int repeat=0;repeat<repeats;repeat++)		
            //write the full logfile to the card		
            DiskPerformanceToolsCppWrapper.SaveResults(path);

            return 1;
		}	


	}
}

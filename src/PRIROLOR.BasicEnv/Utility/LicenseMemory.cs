/*
 * Reads and writes a license area on an I2C EEPROM through native DLLs, choosing the driver by
 * hardware generation. The factory asks the system info for the SLM generation and returns the
 * G0–G3 wrapper or, for any other generation, the G4 wrapper. Callers use ILicenseMemory: Init
 * first, then reads and writes within StartAddress and BufferSize, then DeInit. The G4 wrapper
 * keeps a native handle between Init and DeInit, while the older wrapper holds no state.
 */
using System;
using System.Runtime.InteropServices;
using PRIROLOR.BasicEnv.Hardware;
namespace PRIROLOR.BasicEnv.Utility
{
    /// <summary>
    /// Forwards each call to I2CEEPROMSupport.dll, which takes no handle or device address; the
    /// license area starts at byte 16 and spans 496 bytes, ending at byte 512.
    /// </summary>
    [CLSCompliant(false)]
    public class LicenseMemoryG0G1G2G3 :ILicenseMemory  
    {
        const string I2CEEPROMName= "I2CEEPROMSupport.dll";
        [DllImport(I2CEEPROMName, EntryPoint = "InitI2CEEPROM")]
        public static extern bool InitI2CEEPROM();

        [DllImport(I2CEEPROMName, EntryPoint = "ExitI2CEEPROM")]
        public static extern bool ExitI2CEEPROM();

        [DllImport(I2CEEPROMName, EntryPoint = "WriteDataToI2CEEPROM")]
        private static extern unsafe bool WriteDataToI2CEEPROM(int iStartAddress, byte* pDataBuffer, int iDataLength);
        /// <summary>
        /// The length goes in by ref, so the native call may overwrite the caller's count.
        /// </summary>
        [DllImport(I2CEEPROMName, EntryPoint = "ReadDataFromI2CEEPROM")]
        private static extern unsafe bool ReadDataFromI2CEEPROM(int iStartAddress, byte* pDataBuffer, ref int pDataLength);


        #region ILicenseMemory Members

        public bool Init()
        {
            return InitI2CEEPROM();
        }

        public bool DeInit()
        {
            return ExitI2CEEPROM();
        }

        public unsafe bool ReadData(int StartAddress, byte* pTemp, ref int read)
        {
            return ReadDataFromI2CEEPROM(StartAddress, pTemp, ref read);
        }

        public unsafe bool WriteData(int iStartAddress, byte* pDataBuffer, int iDataLength)
        {
            return WriteDataToI2CEEPROM(iStartAddress, pDataBuffer, iDataLength);
        }

        public int StartAddress
        {
            get { return 16; }
        }

        public int BufferSize
        {
            get { return 496; }
        }
        #endregion
    }

    /// <summary>
    /// Every call to 24lc32.dll needs the handle returned by Init24LC32 and the I2C device address
    /// 0x50.
    /// </summary>
    [CLSCompliant(false)]
    public class LicenseMemoryG4 : ILicenseMemory
    {
        const string I2CEEPROM24lc32Name = "24lc32.dll";
        int i2cAddress = 0x50;
        int handle;
        [DllImport(I2CEEPROM24lc32Name, EntryPoint = "Init24LC32")]
        public static extern int Init24LC32();

        [DllImport(I2CEEPROM24lc32Name, EntryPoint = "Deinit24LC32")]
        public static extern bool Deinit24LC32(int handle);

        [DllImport(I2CEEPROM24lc32Name, EntryPoint = "WriteTo24LC32")]
        private static extern unsafe bool WriteTo24LC32(int handle,
            int i2caddr,
            byte* pDataBuffer,
            int iDataLength,
            int StartAddress);

        [DllImport(I2CEEPROM24lc32Name, EntryPoint = "ReadFrom24LC32")]
        private static extern unsafe bool ReadFrom24LC32(int handle, int i2caddr,
            byte* pDataBuffer,
            int DataLength,
            int iStartAddress);

        #region ILicenseMemory Members

        public bool Init()
        {
            handle = Init24LC32();
            // Both 0 and -1 count as a failed open, but the handle is stored either way, so DeInit
            // passes it on.
            return handle != 0 && handle != -1;
        }

        public bool DeInit()
        {
            bool res = Deinit24LC32(handle);
            // The handle is cleared even when the native close fails, so a later call does not
            // reuse a closed handle.
            handle = 0;
            return res;
        }

        public unsafe bool ReadData(int StartAddress, byte* pTemp, ref int read)
        {
            // The count goes in by value, so the caller's read variable keeps the requested
            // length.
            return ReadFrom24LC32(handle, i2cAddress, pTemp, read, StartAddress);
        }

        public unsafe bool WriteData(int iStartAddress, byte* pDataBuffer, int iDataLength)
        {
            return WriteTo24LC32(handle, 0x50, pDataBuffer, iDataLength, iStartAddress);
        }


        public int StartAddress
        {
            // Both properties give 4 × 128 = 512, so the license area covers bytes 512 to 1023.
            get { return sizeof(Int32)*128; }
        }

        public int BufferSize
        {
            get { return sizeof(Int32) * 128; }
        }
        #endregion
    }
    [CLSCompliant(false)]
    public class LicenseMemoryFactory
    {
        public static ILicenseMemory Create()
        {
            // Each call queries the hardware again, and any generation not listed below reaches
            // the default branch.
            SlmGeneration generation=BasicEnv.Hardware.SystemInfoFactory.CreateSystemInfo().SlmGeneration;
            switch(generation)
            {
                case SlmGeneration.G0:
                case SlmGeneration.G1:
                case SlmGeneration.G2:
                case SlmGeneration.G3:
                    return new LicenseMemoryG0G1G2G3();
                default:
                    return new LicenseMemoryG4();
            }
        }
    }
    /// <summary>
    /// Buffers are raw pointers, so each must hold at least the given number of bytes and stay
    /// fixed for the whole native call.
    /// </summary>
    [CLSCompliant(false)]
    public interface ILicenseMemory
    {
        bool Init();
        bool DeInit();
        unsafe bool ReadData(int iStartAddress, byte* pDataBuffer,ref int iDataLength);
        unsafe bool WriteData(int iStartAddress, byte* pDataBuffer, int iDataLength);
        int StartAddress { get; }
        int BufferSize { get; }
    }
}

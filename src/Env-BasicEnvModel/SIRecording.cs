/*
 * Stores segment measurement records in a binary file or stream. The data starts with a 4-byte
 * header of two Int16 values, the format version and the chunk size, followed by fixed-size
 * chunks; each chunk begins with an Int32 coordinate and then holds the segment's fields. Opening
 * reads the header. SearchSegment then walks the chunks from offset 4 and leaves the stream just
 * past the matching coordinate, which is where the read, write, modify and delete methods act.
 * Fields are read by the saved version's layout but written in the current version's layout.
 * ConvertData copies every live segment into a fresh current-version file or memory stream, and
 * deleted chunks stay in place marked with coordinate -1.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Wraps one stream plus a BinaryReader and BinaryWriter that share its position. Every public
    /// method either moves that position itself or relies on where the previous search or read left
    /// it, so calls on one instance must not interleave.
    /// </summary>
    public class SIRecording : IDisposable                  
    {       
        /// <summary>
        /// Byte sizes of the stored fields. They are summed below into a chunk size for each format
        /// version, so a new field needs both a size here and a matching write and read.
        /// </summary>
        const short stringMaxSize = 30;
        const short stringLengthSize = 2;
        const short chunkSizeSize = 2;
        const short versionSize = 2;            
        
        /// <summary>
        /// Version plus chunk size is 4 bytes, so the first chunk starts at offset 4. That is the
        /// literal offset the scanning methods seek to first.
        /// </summary>
        const short headerSize = versionSize + chunkSizeSize;
        /// <summary>
        /// The coordinate is part of every chunk's size, which is why the scans step chunkSize - 4
        /// after reading it.
        /// </summary>
        const short segmentCoordinateSize = 4;  // as integer

        const short statusSize = 2; 
        const short startTimeSize = 8; // not-human readable
        const short stopTimeSize = 8;
        const short elapsedTimeSize = 8;
        const short overloadPercentSize = 2;
        const short persistentOverloadSize = 1;
        /// <summary>
        /// One byte kept in the layout; writers always fill it with false and readers discard it.
        /// </summary>
        const short persistentUnderrangeObsoleteSize = 1;                

        const short axisTypeSize = 4;
        const short bandwidthSize = 4;
        const short noBandsSize = 4;
        const short firstValueSize = 4;

        const short pressureSpectrumBandSize = 2; // Each band
        /// <summary>
        /// 108 / 2 = 54 bytes reserved for the pressure spectrum, which is 27 two-byte bands;
        /// maxNumberOfBands is therefore 54 / 2 = 27.
        /// </summary>
        const short pressureSpectrumSize = 108 / pressureSpectrumBandSize;
        const short maxNumberOfBands = pressureSpectrumSize / pressureSpectrumBandSize;
        const short intensitySpectrumBandSize = 4; // Each band
        /// <summary>
        /// Intensity and residual index each reserve 2 × 54 = 108 bytes, room for 2 × 27 short
        /// values, matching the 2 × NumberOfBands values ReadSegmentRecording reads.
        /// </summary>
        const short intensitySpectrumSize = 2 * pressureSpectrumSize;
        const short residualPiIndexBandSize = 4; // Each band
        const short residualPiIndexSize = 2 * pressureSpectrumSize;
        
        const short ambientTemperartureSize = 8;
        const short ambientPressureSize = 4;
        /// <summary>
        /// A two-byte length plus 60 bytes of two-byte characters, so at most 30 characters. The
        /// string helpers use this size for every stored string.
        /// </summary>
        const short transducerPreAmpSerialNoSize = 62;// Include string length
        const short transducerSensitivityUnitSize = 4;   

        const short transducer1UsedSize = 62;// Include string length
        /// <summary>
        /// Each calibration time takes 13 bytes: 8 bytes of ticks, 4 of time-zone index and 1 flag
        /// byte, the layout ReadParameterDateTimeZone decodes.
        /// </summary>
        const short transducer1PressureCalibrationTimeSize =  8 + 4 + 1;
        const short transducer1PhaseCalibrationTimeSize = 8 + 4 + 1;
        const short transducer1CalibrationSensitivitySize = 8;

        const short transducer2UsedSize = 62; // Include string length
        const short transducer2PressureCalibrationTimeSize = 8 + 4 + 1;
        const short transducer2PhaseCalibrationTimeSize = 8 + 4 + 1;
        const short transducer2CalibrationSensitivitySize = 8;

        const short differenceSpectrumBandSize = 2;
        /// <summary>
        /// Like the pressure spectrum, 54 bytes for 27 bands.
        /// </summary>
        const short differenceSpectrumSize = 108 / differenceSpectrumBandSize;
        const short differenceZSize = 2;
        const short differenceASize = 2;

        const short elapsedTimeScan1Size = 8;

        const short fullScaleLevelSize = 8;
        const short maxInputLevelSize = 8;

        const short fullScaleLevelCh2Size = 8;
        const short maxInputLevelCh2Size = 8;

        const short calibrationTypeCh1Size = 4;        
        const short calibrationTypeCh2Size = 4;        
        const short windscreenCorrectionCh1Size = 4;
        const short windscreenCorrectionCh2Size = 4;        
        const short rangeSettingCh1Size = 4;
        const short rangeSettingCh2Size = 4;

        const short spacerSize = 8;

        // Different chunk size with different versions
        const short chunkSizeVer1 = segmentCoordinateSize + statusSize + startTimeSize + stopTimeSize + elapsedTimeSize
            + overloadPercentSize + persistentOverloadSize + persistentUnderrangeObsoleteSize + axisTypeSize + bandwidthSize
            + noBandsSize + firstValueSize + pressureSpectrumSize
            + intensitySpectrumSize + residualPiIndexSize;
        /// <summary>
        /// Version 1 totals 320 bytes including the coordinate. Version 2 adds 270 bytes for the
        /// ambient and transducer fields, giving 590.
        /// </summary>
        const short chunkSizeVer2 = chunkSizeVer1 + ambientTemperartureSize + ambientPressureSize + transducerPreAmpSerialNoSize
            + transducerSensitivityUnitSize + transducer1UsedSize + transducer1PressureCalibrationTimeSize
            + transducer1PhaseCalibrationTimeSize + transducer1CalibrationSensitivitySize
            + transducer2UsedSize + transducer2PressureCalibrationTimeSize
            + transducer2PhaseCalibrationTimeSize + transducer2CalibrationSensitivitySize;
        /// <summary>
        /// Adds 54 + 2 + 2 for the difference spectrum and its two totals, giving 648.
        /// </summary>
        const short chunkSizeVer3 = chunkSizeVer2 + differenceSpectrumSize + differenceZSize + differenceASize;
        /// <summary>
        /// Adds one Int64 of ticks, giving 656.
        /// </summary>
        const short chunkSizeVer4 = chunkSizeVer3 + elapsedTimeScan1Size;
        /// <summary>
        /// Adds four doubles, giving 688.
        /// </summary>
        const short chunkSizeVer5 = chunkSizeVer4 + fullScaleLevelSize + maxInputLevelSize + fullScaleLevelCh2Size + maxInputLevelCh2Size;
        /// <summary>
        /// Adds six Int32 enum values, giving 712.
        /// </summary>
        const short chunkSizeVer6 = chunkSizeVer5 + calibrationTypeCh1Size  + calibrationTypeCh2Size + windscreenCorrectionCh1Size 
            + windscreenCorrectionCh2Size + rangeSettingCh1Size + rangeSettingCh2Size;
        /// <summary>
        /// Adds one double, giving 720; with currentVersion at 7 this is the chunk size every newly
        /// created file gets.
        /// </summary>
        const short chunkSizeVer7 = chunkSizeVer6 + spacerSize;

        // Different alignment in octave segment when version change
        const short fillDataForOctaveVer1 = (pressureSpectrumSize + intensitySpectrumSize + residualPiIndexSize) * 2 / 3;

        /// <summary>
        /// Version 1 fill is (54 + 108 + 108) × 2 / 3 = 180 bytes. From version 3 the difference
        /// spectrum joins, giving (270 + 54) × 2 / 3 = 216. Records are packed by their real band
        /// count, so a record with N bands leaves 12 × (27 − N) spectrum bytes unread in versions 3
        /// onward; that equals 216 when N is 9, one third of the bands.
        /// </summary>
        const short fillDataForOctaveVer2 = fillDataForOctaveVer1;
        const short fillDataForOctaveVer3 = (pressureSpectrumSize + intensitySpectrumSize + residualPiIndexSize + differenceSpectrumSize) * 2 / 3;
        const short fillDataForOctaveVer4 = fillDataForOctaveVer3;
        const short fillDataForOctaveVer5 = fillDataForOctaveVer3;
        const short fillDataForOctaveVer6 = fillDataForOctaveVer3;
        const short fillDataForOctaveVer7 = fillDataForOctaveVer3;

        /// <summary>
        /// Written over a chunk's coordinate by DeleteSegment. SegmentCoordinates and both ReadAll
        /// overloads skip chunks with it, but SearchSegment(-1) would match such a chunk.
        /// </summary>
        const short coordinateDeleted = -1;

        /// <summary>
        /// Key under which the spectrum parameters keep their AxisDescriptor;
        /// ReadParameterCollection replaces whatever entry sits under it.
        /// </summary>
        const long axisDescriptorKey = 13;

        // Saved version
        short savedVersion = 0; 
        // Chunk size read from file
        short chunkSize = 0;

        /// <summary>
        /// Set only by the path constructor. It stays empty for stream-backed instances, so
        /// File.Exists fails in both ConvertData overloads and they do nothing.
        /// </summary>
        string fullPath = "";
        /// <summary>
        /// Folder of fullPath with a trailing backslash, built in Initialize; ConvertData puts the
        /// temporary and renamed files there.
        /// </summary>
        string folderPath = "";

        /// <summary>
        /// Either a FileStream opened here or a caller's stream; reader and writer both wrap it, so
        /// a read moves the write position too.
        /// </summary>
        System.IO.Stream stream;
        System.IO.BinaryReader reader;
        System.IO.BinaryWriter writer;
        /// <summary>
        /// Static lock used only by FileName.
        /// </summary>
        private static object lockObj = new object();
        /// <summary>
        /// Only set by Dispose(bool); no other member checks it.
        /// </summary>
        protected bool disposed = false;

        /// <summary>
        /// Shared template passed to the DateTimeZone constructor by ReadParameterDateTimeZone
        /// before the three stored parts are set.
        /// </summary>
        public static DateTimeZone dummyDateTimeZone = new DateTimeZone(DateTime.MinValue);

        /// <summary>
        /// Turns every construction failure into null, including a missing file, a bad header and
        /// an unsupported mode. Callers must check for null before use.
        /// </summary>
        public static SIRecording GetRecording(string path, FileMode fileMode)
        {                        
            try
            {                
                return new SIRecording(path, fileMode);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// With FileMode.Create the header is written and the stream is left open at offset 4. With
        /// Open the header is read from offset 0; any other mode gives an instance whose version
        /// and chunk size stay 0.
        /// </summary>
        public static SIRecording GetRecording(System.IO.Stream stream, FileMode fileMode)
        {                        
            try
            {
                return new SIRecording(stream, fileMode);
            }
            catch (Exception)
            {
                return null;
            }           
        }

        // Current version
        short currentVersion = 7;

        /// <summary>
        /// Unlike GetRecording, exceptions from opening or header validation reach the caller.
        /// </summary>
        public SIRecording(String path, FileMode fileMode)  
        {
            Initialize(path, fileMode);
        }

        public SIRecording(System.IO.Stream stream, FileMode fileMode)
        {                
            // Assigned before Initialize so the stream is reachable by Close even though that
            // overload takes it as a parameter.
            this.stream = stream;
            Initialize(stream, fileMode);
        }
        
        /// <summary>
        /// Opens the file for read and write, then either writes a new header and closes it, or
        /// reads and checks an existing header.
        /// </summary>
        private void Initialize(string path, FileMode fileMode)
        {
            fullPath = path;
            // Every component but the last is rejoined with a backslash, so data\x.sgm becomes
            // data\ and a bare file name gives an empty folder.
            string[] folders = path.Split(System.IO.Path.DirectorySeparatorChar);
            folderPath = "";
            for (int i = 0; i < folders.Length - 1; i++)
            {
                folderPath += folders[i] + "\\";
            }
          
            // FileMode.Create truncates any existing file; FileMode.Open throws if the file is
            // missing.
            stream = new System.IO.FileStream(path, fileMode, System.IO.FileAccess.ReadWrite);
            reader = new System.IO.BinaryReader(stream);
            writer = new System.IO.BinaryWriter(stream);
            switch (fileMode)
            {
                case FileMode.Create:
                    // Writes version 7 and chunk size 720, then closes. The instance has no stream
                    // afterwards, so the file must be reopened with FileMode.Open before segments
                    // can be added.
                    writer.Write(currentVersion);
                    switch (currentVersion)
                    {
                        case 1:
                            writer.Write(chunkSizeVer1);
                            break;
                        case 2:
                            writer.Write(chunkSizeVer2);
                            break;
                        case 3:
                            writer.Write(chunkSizeVer3);
                            break;
                        case 4:
                            writer.Write(chunkSizeVer4);
                            break;
                        case 5:
                            writer.Write(chunkSizeVer5);
                            break;
                        case 6:
                            writer.Write(chunkSizeVer6);
                            break;
                        case 7:
                            writer.Write(chunkSizeVer7);
                            break;
                    }                    
                    Close();
                    break;
                case FileMode.Open:                                        
                    // savedVersion selects which field groups ReadSegmentRecording reads, and
                    // chunkSize drives every scan step.
                    savedVersion = reader.ReadInt16();
                    chunkSize = reader.ReadInt16();
                    // A chunk smaller than its 4-byte coordinate would make the scans step by a
                    // negative chunkSize - 4, so such a header is rejected and the file closed.
                    if (chunkSize < segmentCoordinateSize)
                    {
                        stream.Close();
                        throw new InvalidDataException("Invalid chunk size in SI recording");
                    }
                    // Rewinding is not needed by the scans, which seek from the beginning
                    // themselves, but it leaves the stream at the header.
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    break;
                default:
                    // The file stream was already opened above; GetRecording turns this exception
                    // into null.
                    throw new InvalidProgramException("Invalid file mode for SI recording");
            }                                
        }

        /// <summary>
        /// Same header handling as the path overload, but the caller's stream is never closed here.
        /// Segments can then be added to a stream just created, after it is reopened with
        /// FileMode.Open.
        /// </summary>
        private void Initialize(System.IO.Stream stream, FileMode fileMode)
        {
            reader = new System.IO.BinaryReader(stream);
            writer = new System.IO.BinaryWriter(stream);
            switch (fileMode)
            {
                case FileMode.Create:
                    writer.Write(currentVersion);
                    switch (currentVersion)
                    {
                        case 1:
                            writer.Write(chunkSizeVer1);
                            break;
                        case 2:
                            writer.Write(chunkSizeVer2);
                            break;
                        case 3:
                            writer.Write(chunkSizeVer3);
                            break;
                        case 4:
                            writer.Write(chunkSizeVer4);
                            break;
                        case 5:
                            writer.Write(chunkSizeVer5);
                            break;
                        case 6:
                            writer.Write(chunkSizeVer6);
                            break;
                        case 7:
                            writer.Write(chunkSizeVer7);
                            break;
                    }
                    break;
                case FileMode.Open:
                    // The stream may have been left at offset 4 by a Create-mode instance, so it
                    // is rewound before the header is read.
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    savedVersion = reader.ReadInt16();
                    chunkSize = reader.ReadInt16();
                    if (chunkSize < segmentCoordinateSize)
                    {
                        // The caller's stream is left open on failure.
                        throw new InvalidDataException("Invalid chunk size in SI recording");
                    }
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    break;
            }
        }

        /// <summary>
        /// Closes the stream and drops the reader and writer, so any later call on this instance
        /// throws. Create-mode path construction, ReadAll() and both ConvertData overloads call it.
        /// </summary>
        public void Close()
        {
            stream.Close();
            reader = null;
            writer = null;
        }

        ~SIRecording()
        {
            // Runs only if Dispose was not called; it touches no stream.
            Dispose(false);
        }

        public void Dispose()
        {
            // Suppressed before Dispose(true) so the finalizer never runs for an instance already
            // disposed.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Only flips disposed under a lock on the instance, so disposing does not close the
        /// stream; Close is what releases the file.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (!disposed)
                {                    
                    disposed = true;
                }
            }
        }   

        /// <summary>
        /// The header version read by FileMode.Open, or 0 for instances built with any other mode.
        /// </summary>
        public short SavedVersion
        {
            get
            {
                return savedVersion;
            }
        }

        /// <summary>
        /// Appends a chunk at the end: the coordinate, then chunkSize - 4 zero bytes, then steps
        /// back so the stream sits right after the coordinate where the field writers start. There
        /// is no duplicate check; a second chunk with the same coordinate is appended and searches
        /// only ever find the first. It needs chunkSize from FileMode.Open, because with 0 the
        /// array length is -4 and the allocation throws.
        /// </summary>
        public void CreateSegment(int coordinate)
        {
            stream.Seek(0, System.IO.SeekOrigin.End);
            writer.Write(coordinate);
            // Initialize all data to zero
            byte[] zeroBytes = new byte[chunkSize - 4];
            writer.Write(zeroBytes);
            stream.Seek(-zeroBytes.Length, System.IO.SeekOrigin.Current);
        }

        /// <summary>
        /// Linear scan from the first chunk. On success the stream is left just after the matching
        /// coordinate, at the status field, which ModifyStatus, ModifyRecording, DeleteSegment and
        /// LookupRecording rely on.
        /// </summary>
        public bool SearchSegment(int coordinate)
        {
            long seekOffSet = 4;
            System.IO.SeekOrigin seekOrigin = System.IO.SeekOrigin.Begin;
            int foundCoordinate = 0;
            do
            {
                // The first pass seeks absolutely to offset 4; later passes move relative to the
                // coordinate just read.
                stream.Seek(seekOffSet, seekOrigin);
                // Seeking past the end does not fail, so the end is detected by comparing the
                // position with the length.
                if (stream.Position >= stream.Length)
                {
                    return false;
                }
                foundCoordinate = reader.ReadInt32();
                seekOrigin = System.IO.SeekOrigin.Current;
                // After the 4-byte coordinate, the next coordinate is chunkSize - 4 bytes ahead;
                // with 720-byte chunks they sit at 4, 724, 1444 and so on.
                seekOffSet = chunkSize - 4;
                // The search stop if a match is found
            } while (foundCoordinate != coordinate);
            return true;
        }

        /// <summary>
        /// Plain alias of SearchSegment, leaving the stream at the same place.
        /// </summary>
        private bool SearchSegmentStatus(int coordinate)
        {
            return SearchSegment(coordinate);
        }

        /// <summary>
        /// Returns live coordinates in file order, skipping deleted chunks; a duplicated coordinate
        /// appears once per chunk that holds it. A header-only file returns an empty list, because
        /// the first seek lands at the length.
        /// </summary>
        public List<int> SegmentCoordinates()
        {
            List<int> coordinates = new List<int>();

            long seekOffSet = 4;
            System.IO.SeekOrigin seekOrigin = System.IO.SeekOrigin.Begin;
            do
            {
                stream.Seek(seekOffSet, seekOrigin);
                // Reach end of file
                if (stream.Position >= stream.Length)
                {
                    break;
                }

                int coordinate = reader.ReadInt32();
                if (coordinate != coordinateDeleted)
                {
                    coordinates.Add(coordinate);
                }
                seekOrigin = System.IO.SeekOrigin.Current;
                seekOffSet = chunkSize - 4;
                // Some invalid data at the end of the file ?
            } while (stream.Length - stream.Position > chunkSize);
            return coordinates;
        }

        /// <summary>
        /// Also moves the stream to just after the found coordinate.
        /// </summary>
        public bool SegmentExist(int coordinate)
        {
            return SearchSegment(coordinate);
        }

        /// <summary>
        /// Overwrites the found chunk's fields in place with the collection's values, including its
        /// own SegmentStatus, then rereads the chunk from disk. It returns null with nothing
        /// written when the coordinate is absent.
        /// </summary>
        public SegmentRecording ModifyRecording(int coordinate, IParameterCollection paramCollection)
        {   if (!SearchSegmentStatus(coordinate))
            {
                return null;
            }
            WriteParameterCollection(paramCollection);
            return LookupRecording(coordinate);
        }

        /// <summary>
        /// The status is the first field after the coordinate, so writing two bytes at the search
        /// position replaces it and nothing else.
        /// </summary>
        public SegmentRecording ModifyStatus(int coordinate, short status)
        {
            if (!SearchSegmentStatus(coordinate))
            {
                return null;
            }            
            // Stream is just past the coordinate here, courtesy of the successful search above.
            writer.Write(status);
            return LookupRecording(coordinate);
        }

        /// <summary>
        /// Always appends a new chunk, even for a coordinate already present, and sets the caller's
        /// SegmentStatus parameter to None before writing. The returned record is read back from
        /// the first chunk holding that coordinate.
        /// </summary>
        public SegmentRecording WriteRecording(int coordinate, IParameterCollection paramCollection)
        {
            CreateSegment(coordinate);
            // Always OK when creating a recording
            paramCollection["SegmentStatus"].ValueInt16 = Convert.ToInt16(SIStatusCodes.None);
            WriteParameterCollection(paramCollection);
            return LookupRecording(coordinate);
        }

        /// <summary>
        /// Stores the named parameter's text in the fixed 62-byte layout: the length, then 60 bytes
        /// holding two bytes per character with the unused tail left zero. Text must be at most 30
        /// characters; longer text indexes past the buffer and throws after the length has already
        /// been written.
        /// </summary>
        private void WriteParameterString(IParameterCollection paramCollection, string parameterName)
        {            
            short len = (short)paramCollection[parameterName].ValueString.Length;
            byte[] bytes = BitConverter.GetBytes(len);            
            writer.Write(bytes, 0, bytes.Length);            
            // Zero-filled buffer, so a short or empty string still writes all 60 bytes and keeps
            // later fields at their offsets.
            bytes = new byte[transducerPreAmpSerialNoSize - stringLengthSize];
            if (len > 0)
            {
                for (int i = 0, j = 0; i < len; i++)
                {
                    byte[] bytes2 = BitConverter.GetBytes(paramCollection[parameterName].ValueString[i]);
                    for (int k = 0; k < sizeof(short); k++)
                    {
                        bytes[j++] = bytes2[k];
                    }
                }
            }            
            writer.Write(bytes, 0, bytes.Length);            
        }

        /// <summary>
        /// Same 62-byte layout as the parameter overload, taking the text directly; it is used by
        /// WriteSegmentRecording.
        /// </summary>
        private void WriteParameterString(string parameterValue)
        {
            short len = (short)parameterValue.Length;
            byte[] bytes = BitConverter.GetBytes(len);
            writer.Write(bytes, 0, bytes.Length);
            bytes = new byte[transducerPreAmpSerialNoSize - stringLengthSize];
            if (len > 0)
            {
                for (int i = 0, j = 0; i < len; i++)
                {
                    byte[] bytes2 = BitConverter.GetBytes(parameterValue[i]);
                    for (int k = 0; k < sizeof(short); k++)
                    {
                        bytes[j++] = bytes2[k];
                    }
                }
            }
            writer.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Always consumes the full 62 bytes whatever the length, so the next field stays aligned.
        /// A length above 30 throws InvalidDataException, and a zero or negative length returns an
        /// empty string.
        /// </summary>
        private string ReadParameterString()
        {            
            short len = reader.ReadInt16();
            byte[] bytes = reader.ReadBytes(transducerPreAmpSerialNoSize - stringLengthSize);                    
            // 60 bytes / 2 = 30 characters is the largest length that fits.
            if (len > bytes.Length / sizeof(short))
            {
                throw new InvalidDataException("Invalid string length in SI recording");
            }
            if (len > 0)
            {
                char[] chars = new char[len];
                for (int i = 0; i < len; i++)
                {                   
                    chars[i] = BitConverter.ToChar(bytes, i * sizeof(short));                    
                }
                return new string(chars);                
            }
            return "";
        }

        /// <summary>
        /// Reads the 13-byte calibration time: ticks at offset 0, time-zone index at offset 8 and
        /// the daylight-saving flag at offset 12.
        /// </summary>
        private DateTimeZone ReadParameterDateTimeZone()
        {                        
            short size = transducer1PressureCalibrationTimeSize;
            byte[] bytes = new byte[size];
            reader.Read(bytes, 0, size);
            DateTimeZone dtz = new DateTimeZone(dummyDateTimeZone);
            dtz.DateTime = new DateTime(BitConverter.ToInt64(bytes, 0));
            // The stored Int32 is a time-zone index resolved through BKTimeZone, not an offset.
            dtz.TimeZone = PRIROLOR.Platform.Utility.DotNETExtensions.System.BKTimeZone.GetTimeZoneByIndex(BitConverter.ToInt32(bytes, sizeof(long)));
            dtz.UseDaylightSaving = BitConverter.ToBoolean(bytes,  sizeof(long) + sizeof(int));            
            return dtz ;
        }

        /// <summary>
        /// Writes the 13-byte layout read by ReadParameterDateTimeZone, taking ticks, index and
        /// flag from the named parameter's DateTime, Int32 and Boolean accessors.
        /// </summary>
        private void WriteParameterDateTimeZone(IParameterCollection paramCollection, string parameterName)
        {
            byte[] bytes = null;
            // Ticks
            bytes = BitConverter.GetBytes(paramCollection[parameterName].ValueDateTime.Ticks );
            writer.Write(bytes, 0, bytes.Length);
            // Time zone index
            bytes = BitConverter.GetBytes(paramCollection[parameterName].ValueInt32);
            writer.Write(bytes, 0, bytes.Length);            
            // Use daylight saving
            bytes = BitConverter.GetBytes(paramCollection[parameterName].ValueBoolean);
            writer.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Same 13 bytes, taken from a DateTimeZone value; the index comes from its TimeZone.
        /// </summary>
        private void WriteParameterDateTimeZone(DateTimeZone parameterValue)
        {
            byte[] bytes = null;
            // Ticks
            bytes = BitConverter.GetBytes(parameterValue.DateTime.Ticks);
            writer.Write(bytes, 0, bytes.Length);
            // Time zone index
            bytes = BitConverter.GetBytes(parameterValue.TimeZone.Index);
            writer.Write(bytes, 0, bytes.Length);
            // Use daylight saving
            bytes = BitConverter.GetBytes(parameterValue.UseDaylightSaving);
            writer.Write(bytes, 0, bytes.Length);
        }
                
        /// <summary>
        /// Writes a record's fields from the stream's current position, which must be just after a
        /// coordinate. The order must match ReadSegmentRecording exactly. Field groups are gated on
        /// currentVersion, and each group matches the sizes added to the chunk size of that
        /// version.
        /// </summary>
        private void WriteParameterCollection(IParameterCollection paramCollection)
        {
            // The pressure spectrum's axis descriptor supplies the axis type, bandwidth, band
            // count and first band written below.
            AxisDescriptor pressureSpectrum = (AxisDescriptor)paramCollection["PressureCPBLZeq"].Descriptors[axisDescriptorKey];      
            writer.Write(paramCollection["SegmentStatus"].ValueInt16);
            writer.Write(paramCollection["StartDateTime"].ValueDateTime.Ticks);      
            writer.Write(paramCollection["StopDateTime"].ValueDateTime.Ticks);      
            writer.Write(paramCollection["ElapsedTime"].ValueTimeSpan.Ticks);            
            writer.Write(paramCollection["OLpct"].ValueInt16);
            writer.Write(paramCollection["PersistentOverload"].ValueBoolean);    
            writer.Write(false); // Obsolete but keep   
            // Read back as AxisType, BandWidth, NumberOfBands and FirstBand; NumberOfBands must
            // stay within 0–27 or reading throws.
            writer.Write((int)pressureSpectrum.AxisType);       
            writer.Write(pressureSpectrum.Delta);       
            writer.Write(pressureSpectrum.Count);       
            writer.Write(pressureSpectrum.FirstValue);
            // Each array is written at its full length, but reading takes Count, 2 × Count and 2 ×
            // Count values. Lengths other than those shift every later field.
            short[] pressureDataToStore = (short[])paramCollection["PressureCPBLZeq"].Value;
            for (int i = 0; i < pressureDataToStore.Length; i++)
            {
                writer.Write(pressureDataToStore[i]);
            }
            short[] intensityDataToStore = (short[])paramCollection["IntensityCPBLZeq"].Value;
            for (int i = 0; i < intensityDataToStore.Length; i++)
            {
                writer.Write(intensityDataToStore[i]);
            }
            short[] piIndexDataToStore = (short[])paramCollection["ResidualPIIndexCPB"].Value;
            for (int i = 0; i < piIndexDataToStore.Length; i++)
            {
                writer.Write(piIndexDataToStore[i]);
            }

            // After ver 1
            if (currentVersion > 1)
            {
                // Fields added in version 2, totalling the 270 bytes that chunkSizeVer2 adds.
                writer.Write(paramCollection["SegmentAmbientTemperature"].ValueDouble);
                writer.Write(paramCollection["SegmentAmbientPressure"].ValueInt32);
                // Each string here takes the full 62 bytes regardless of its length.
                WriteParameterString(paramCollection, "SegmentTransducerPreampSerialNo");
                writer.Write(
                    paramCollection["SegmentTransducerSensitivityUnit" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch1)].ValueInt32);
 
                WriteParameterString(paramCollection, "SegmentTransducer1Used");
                WriteParameterDateTimeZone(paramCollection, "SegmentTransducer1PressureCalibrationTime");
                WriteParameterDateTimeZone(paramCollection, "SegmentTransducer1PhaseCalibrationTime");
                writer.Write(paramCollection["SegmentTransducer1CalibrationSensitivity"].ValueDouble);

                WriteParameterString(paramCollection, "SegmentTransducer2Used");
                WriteParameterDateTimeZone(paramCollection, "SegmentTransducer2PressureCalibrationTime");
                WriteParameterDateTimeZone(paramCollection, "SegmentTransducer2PhaseCalibrationTime");
                writer.Write(paramCollection["SegmentTransducer2CalibrationSensitivity"].ValueDouble);
            }

            // After ver 2
            if (currentVersion > 2)
            {
                // Read back as Count values, so this array must also have the band count as its
                // length.
                short[] differenceSpectrumToStore = (short[])paramCollection["ScanDifferenceCPB"].Value;
                for (int i = 0; i < differenceSpectrumToStore.Length; i++)
                {
                    writer.Write(differenceSpectrumToStore[i]);
                }
                // Unboxed directly, so the parameter must hold a boxed short.
                short differenceZ = (short)paramCollection["ScanDifferenceZ"].Value;
                writer.Write(differenceZ);
                short differenceA = (short)paramCollection["ScanDifferenceA"].Value;
                writer.Write(differenceA);
            }

            // After ver 3
            if (currentVersion > 3)
            {
                writer.Write(paramCollection["ElapsedTimeScan1"].ValueTimeSpan.Ticks );
            }

            // After ver 4
            if (currentVersion > 4)
            {
                writer.Write(paramCollection["FullScaleLevel"].ValueDouble);
                writer.Write(paramCollection["MaxInputLevel"].ValueDouble);
                writer.Write(paramCollection["FullScaleLevel-Ch2"].ValueDouble);
                writer.Write(paramCollection["MaxInputLevel-Ch2"].ValueDouble);
            }

            // After ver 5
            if (currentVersion > 5)
            {
                // Enum values are stored as Int32 and cast back on read.
                writer.Write((int)(PersistentDataCalibrationType)paramCollection["SegmentCalibrationTypeCh1"].Value);
                writer.Write((int)(PersistentDataCalibrationType)paramCollection["SegmentCalibrationTypeCh2"].Value);                
                writer.Write((int)(WindScreenCorrection)paramCollection["SegmentWindscreenCorrectionCh1"].Value);
                writer.Write((int)(WindScreenCorrection)paramCollection["SegmentWindscreenCorrectionCh2"].Value);   
                writer.Write((int)(RangeSetting)paramCollection["SegmentRangeSettingCh1"].Value);
                writer.Write((int)(RangeSetting)paramCollection["SegmentRangeSettingCh2"].Value);                
            }

            // After ver. 6
            if (currentVersion > 6)
            {
                writer.Write(paramCollection["SegmentSpacer"].ValueDouble);
            }
        }

        /// <summary>
        /// On a miss it returns false and leaves the collection untouched; on a hit the
        /// collection's values are replaced from the file.
        /// </summary>
        public bool ReadRecording(int coordinate, IParameterCollection paramCollection)
        {            
            if (SearchSegmentStatus(coordinate))
            {
                ReadParameterCollection(paramCollection);                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the record at the current position and copies it into the named parameters created
        /// by CreateParameterCollection.
        /// </summary>
        private void ReadParameterCollection(IParameterCollection paramCollection)
        {
            // A single descriptor is built and attached to all four spectrum parameters, since
            // they share one axis.
            AxisDescriptor pressureSpectrum = new AxisDescriptor();
            SegmentRecording recordingData = new SegmentRecording();

            ReadSegmentRecording(ref recordingData);
            
            paramCollection["SegmentStatus"].ValueInt16 = recordingData.Status;
            paramCollection["StartDateTime"].ValueDateTime = recordingData.StartTime;
            paramCollection["StopDateTime"].ValueDateTime = recordingData.StopTime;
            paramCollection["ElapsedTime"].ValueTimeSpan = recordingData.ElapsedTime;            
            paramCollection["OLpct"].ValueInt16 = recordingData.OverloadPercent;
            paramCollection["PersistentOverload"].ValueBoolean = recordingData.PersistentOverload;           

            ((DataDescriptorBase)pressureSpectrum).Category = DataDescriptorCategory.Axis;
            pressureSpectrum.AxisType = recordingData.AxisType;
            pressureSpectrum.Delta = recordingData.BandWidth;
            int numberOfBands = recordingData.NumberOfBands;
            pressureSpectrum.Count = numberOfBands;
            pressureSpectrum.FirstValue = recordingData.FirstBand;

            IParameter p = paramCollection["PressureCPBLZeq"];
            IDescriptor d = p.Descriptors[axisDescriptorKey];
            // Any descriptor already under the axis key is removed first, so each parameter ends
            // with just the one read from the file.
            if (d != null)
            {
                p.Descriptors.Remove(d);
            }
            p.Descriptors.Add(pressureSpectrum);
            p.Value = recordingData.PressureSpectrum;

            p = paramCollection["IntensityCPBLZeq"];
            d = p.Descriptors[axisDescriptorKey];
            if (d != null)
            {
                p.Descriptors.Remove(d);
            }
            p.Descriptors.Add(pressureSpectrum);
            p.Value = recordingData.IntensitySpectrum;

            p = paramCollection["ResidualPIIndexCPB"];
            d = p.Descriptors[axisDescriptorKey];
            if (d != null)
            {
                p.Descriptors.Remove(d);
            }
            p.Descriptors.Add(pressureSpectrum);
            p.Value = recordingData.ResidualPiIndex;

            // Copied whatever the saved version. For older files these fields hold what the
            // SegmentRecording had before reading, because ReadSegmentRecording skips their
            // groups.
            paramCollection["SegmentAmbientTemperature"].ValueDouble = recordingData.AmbientTemperature;
            paramCollection["SegmentAmbientPressure"].ValueInt32 = recordingData.AmbientPressure;
            paramCollection["SegmentTransducerPreampSerialNo"].ValueString = recordingData.TransducerPreAmpSerialNo;
            // Assigned as the boxed enum through Value rather than a typed accessor.
            paramCollection["SegmentTransducerSensitivityUnit"].Value = recordingData.TransducerSensitivityUnit;

            paramCollection["SegmentTransducer1Used"].ValueString = recordingData.Transducer1Used;
            paramCollection["SegmentTransducer1PressureCalibrationTime"].Value = recordingData.Transducer1PressureCalibrationTime;
            paramCollection["SegmentTransducer1PhaseCalibrationTime"].Value = recordingData.Transducer1PhaseCalibrationTime;
            paramCollection["SegmentTransducer1CalibrationSensitivity"].ValueDouble = recordingData.Transducer1CalibrationSensitivity;

            paramCollection["SegmentTransducer2Used"].ValueString = recordingData.Transducer2Used;
            paramCollection["SegmentTransducer2PressureCalibrationTime"].Value = recordingData.Transducer2PressureCalibrationTime;
            paramCollection["SegmentTransducer2PhaseCalibrationTime"].Value = recordingData.Transducer2PhaseCalibrationTime;
            paramCollection["SegmentTransducer2CalibrationSensitivity"].ValueDouble = recordingData.Transducer2CalibrationSensitivity;            
            
            p = paramCollection["ScanDifferenceCPB"];
            d = p.Descriptors[axisDescriptorKey];
            if (d != null)
            {
                p.Descriptors.Remove(d);
            }
            p.Descriptors.Add(pressureSpectrum);
            p.Value = recordingData.DifferenceSpectrum;

            p = paramCollection["ScanDifferenceZ"];
            p.Value = recordingData.DifferenceZ;

            p = paramCollection["ScanDifferenceA"];
            p.Value = recordingData.DifferenceA;

            paramCollection["ElapsedTimeScan1"].ValueTimeSpan = recordingData.ElapsedTimeScan1;

            paramCollection["FullScaleLevel"].ValueDouble = recordingData.FullScaleLevel;
            paramCollection["MaxInputLevel"].ValueDouble = recordingData.MaxInputLevel;
            paramCollection["FullScaleLevel-Ch2"].ValueDouble = recordingData.FullScaleLevelCh2;
            paramCollection["MaxInputLevel-Ch2"].ValueDouble = recordingData.MaxInputLevelCh2;

            paramCollection["SegmentCalibrationTypeCh1"].Value = recordingData.CalibrationTypeCh1;
            paramCollection["SegmentCalibrationTypeCh2"].Value = recordingData.CalibrationTypeCh2;
            paramCollection["SegmentWindscreenCorrectionCh1"].Value = recordingData.WindscreenCorrectionCh1;
            paramCollection["SegmentWindscreenCorrectionCh2"].Value = recordingData.WindscreenCorrectionCh2;
            paramCollection["SegmentRangeSettingCh1"].Value = recordingData.RangeSettingCh1;
            paramCollection["SegmentRangeSettingCh2"].Value = recordingData.RangeSettingCh2;

            paramCollection["SegmentSpacer"].Value = recordingData.Spacer;
        }

        /// <summary>
        /// Reads the record, steps back one chunk and overwrites its coordinate with -1. The chunk
        /// stays in the file and is only skipped from then on. It relies on the read ending exactly
        /// at the chunk's end: with 720-byte chunks, a full read ends 716 bytes after the
        /// coordinate, so seeking back 720 lands on the coordinate.
        /// </summary>
        public SegmentRecording DeleteSegment(int coordinate)
        {
            if (SearchSegment(coordinate))
            {
                SegmentRecording segment = new SegmentRecording(coordinate);
                ReadSegmentRecording(ref segment);
                stream.Seek(-chunkSize, System.IO.SeekOrigin.Current);                
                writer.Write((int)coordinateDeleted);
                return segment;
            }
            return null;
        }
        
        /// <summary>
        /// Returns a fresh record for the first chunk with this coordinate, or null; the stream is
        /// left after the record's fields.
        /// </summary>
        public SegmentRecording LookupRecording(int coordinate)
        {
            if (SearchSegment(coordinate))
            {
                SegmentRecording segmentData = new SegmentRecording(coordinate);
                ReadSegmentRecording(ref segmentData);
                return segmentData;
            }
            return null;
        }

        /// <summary>
        /// Writes every version-7 field from the current position, whatever the file's saved
        /// version, so the stream must already be placed after a coordinate by CreateSegment. It
        /// always returns true.
        /// </summary>
        public bool WriteSegmentRecording(SegmentRecording recording)
        {
            writer.Write(recording.Status);
            writer.Write(recording.StartTime.Ticks);
            writer.Write(recording.StopTime.Ticks);
            writer.Write(recording.ElapsedTime.Ticks);
            writer.Write(recording.OverloadPercent);
            writer.Write(recording.PersistentOverload);
            writer.Write(false); // obsolete
            writer.Write((int)recording.AxisType);
            writer.Write(recording.BandWidth);
            writer.Write(recording.NumberOfBands);
            writer.Write(recording.FirstBand);            
            // Arrays are written at their own lengths, so they must hold NumberOfBands, 2 ×
            // NumberOfBands and 2 × NumberOfBands values to match the reader.
            for (int i = 0; i < recording.PressureSpectrum.Length; i++)
            {
                writer.Write(recording.PressureSpectrum[i]);
            }
            for (int i = 0; i < recording.IntensitySpectrum.Length; i++)
            {
                writer.Write(recording.IntensitySpectrum[i]);
            }
            for (int i = 0; i < recording.ResidualPiIndex.Length; i++)
            {
                writer.Write(recording.ResidualPiIndex[i]);
            }

            writer.Write(recording.AmbientTemperature);
            writer.Write(recording.AmbientPressure);
            WriteParameterString(recording.TransducerPreAmpSerialNo);
            writer.Write(Convert.ToInt32(recording.TransducerSensitivityUnit));

            WriteParameterString(recording.Transducer1Used);
            WriteParameterDateTimeZone(recording.Transducer1PressureCalibrationTime);
            WriteParameterDateTimeZone(recording.Transducer1PhaseCalibrationTime);
            writer.Write(recording.Transducer1CalibrationSensitivity);

            WriteParameterString(recording.Transducer2Used);
            WriteParameterDateTimeZone(recording.Transducer2PressureCalibrationTime);
            WriteParameterDateTimeZone(recording.Transducer2PhaseCalibrationTime);
            writer.Write(recording.Transducer2CalibrationSensitivity);

            // Provide default value
            if (recording.DifferenceSpectrum == null)
            {
                // Records from files before version 3 may lack the difference spectrum. This fills
                // one with short.MinValue per band and assigns it back into the caller's record;
                // for 27 bands that is 27 values of -32768.
                short[] dif = new short[recording.NumberOfBands];
                for (int i = 0; i < dif.Length; i++)
                {
                    dif[i] = short.MinValue;
                }
                recording.DifferenceSpectrum = dif;
            }            
            for (int i = 0; i < recording.DifferenceSpectrum.Length; i++)
            {
                writer.Write(recording.DifferenceSpectrum[i]);
            }
            writer.Write(recording.DifferenceZ);
            writer.Write(recording.DifferenceA);            

            writer.Write(recording.ElapsedTimeScan1.Ticks);

            writer.Write(recording.FullScaleLevel);
            writer.Write(recording.MaxInputLevel);            
            writer.Write(recording.FullScaleLevelCh2);
            writer.Write(recording.MaxInputLevelCh2);            

            // New version 6
            writer.Write((int)recording.CalibrationTypeCh1);
            writer.Write((int)recording.CalibrationTypeCh2);            
            writer.Write((int)recording.WindscreenCorrectionCh1);
            writer.Write((int)recording.WindscreenCorrectionCh2);
            writer.Write((int)recording.RangeSettingCh1);
            writer.Write((int)recording.RangeSettingCh2);

            // new version 7
            writer.Write(recording.Spacer);
            
            return true;
        }            
        
        /// <summary>
        /// Reads a record from just after its coordinate, taking fields group by group according to
        /// savedVersion. The band count sizes all spectrum arrays.
        /// </summary>
        private void ReadSegmentRecording(ref SegmentRecording recording)
        {
            recording.Status = reader.ReadInt16();
            recording.StartTime = new DateTime(reader.ReadInt64());
            recording.StopTime = new DateTime(reader.ReadInt64());
            recording.ElapsedTime = new TimeSpan(reader.ReadInt64());
            recording.OverloadPercent = reader.ReadInt16();
            recording.PersistentOverload = reader.ReadBoolean();                                    
            // Obsolete
            reader.ReadBoolean();
            recording.AxisType = (AxisType)reader.ReadInt32();
            recording.BandWidth = reader.ReadInt32();
            recording.NumberOfBands = reader.ReadInt32();
            // The count is checked before any array is allocated, so a corrupt value throws
            // instead of reading past the record.
            if (recording.NumberOfBands < 0 || recording.NumberOfBands > maxNumberOfBands)
            {
                throw new InvalidDataException("Invalid number of bands in SI recording");
            }
            recording.FirstBand = reader.ReadInt32();
            recording.PressureSpectrum = new short[recording.NumberOfBands];
            for (int i = 0; i < recording.PressureSpectrum.Length; i++)
            {
                recording.PressureSpectrum[i] = reader.ReadInt16();
            }
            // Two values per band, matching the 2 × 54-byte reserve.
            recording.IntensitySpectrum = new short[2 * recording.NumberOfBands];
            for (int i = 0; i < recording.IntensitySpectrum.Length; i++)
            {
                recording.IntensitySpectrum[i] = reader.ReadInt16();
            }
            recording.ResidualPiIndex = new short[2 * recording.NumberOfBands];
            for (int i = 0; i < recording.ResidualPiIndex.Length; i++)
            {
                recording.ResidualPiIndex[i] = reader.ReadInt16();
            }
            
            // Groups added after version 1 are read only if the file's version already had them,
            // as summed in the chunk size constants.
            if (savedVersion > 1)
            {
                recording.AmbientTemperature = reader.ReadDouble();
                recording.AmbientPressure = reader.ReadInt32();
                recording.TransducerPreAmpSerialNo = ReadParameterString();
                recording.TransducerSensitivityUnit = (SensitivityUnitEnum)reader.ReadInt32();

                recording.Transducer1Used = ReadParameterString();
                recording.Transducer1PressureCalibrationTime = ReadParameterDateTimeZone();
                recording.Transducer1PhaseCalibrationTime = ReadParameterDateTimeZone();
                recording.Transducer1CalibrationSensitivity = reader.ReadDouble();

                recording.Transducer2Used = ReadParameterString();
                recording.Transducer2PressureCalibrationTime = ReadParameterDateTimeZone();
                recording.Transducer2PhaseCalibrationTime = ReadParameterDateTimeZone();
                recording.Transducer2CalibrationSensitivity = reader.ReadDouble();
            }
            if (savedVersion > 2)
            {
                recording.DifferenceSpectrum = new short[recording.NumberOfBands];
                for (int i = 0; i < recording.DifferenceSpectrum.Length; i++)
                {
                    recording.DifferenceSpectrum[i] = reader.ReadInt16();
                }
                recording.DifferenceZ = reader.ReadInt16();
                recording.DifferenceA = reader.ReadInt16();               
            }
            if (savedVersion > 3)
            {
                recording.ElapsedTimeScan1 = new TimeSpan(reader.ReadInt64());
            }
            if (savedVersion > 4)
            {
                recording.FullScaleLevel = reader.ReadDouble();
                recording.MaxInputLevel = reader.ReadDouble();
                recording.FullScaleLevelCh2 = reader.ReadDouble();
                recording.MaxInputLevelCh2 = reader.ReadDouble();
            }
            if (savedVersion > 5)
            {
                recording.CalibrationTypeCh1 = (PersistentDataCalibrationType)reader.ReadInt32();
                recording.CalibrationTypeCh2 = (PersistentDataCalibrationType)reader.ReadInt32();                
                recording.WindscreenCorrectionCh1 = (WindScreenCorrection)reader.ReadInt32();
                recording.WindscreenCorrectionCh2 = (WindScreenCorrection)reader.ReadInt32();
                recording.RangeSettingCh1 = (RangeSetting)reader.ReadInt32();
                recording.RangeSettingCh2 = (RangeSetting)reader.ReadInt32();
            }
            if (savedVersion > 6)
            {
                recording.Spacer = reader.ReadDouble();
            }
            // Octave bands, fill alignment data
            if (recording.BandWidth == 1)
            {
                // Only versions 1–7 skip anything; any other saved version leaves the stream where
                // the last field ended.
                switch (savedVersion)
                {
                    case 1:                    
                        stream.Seek(fillDataForOctaveVer1, System.IO.SeekOrigin.Current);
                        break;
                    case 2:
                        stream.Seek(fillDataForOctaveVer2, System.IO.SeekOrigin.Current);
                        break;
                    case 3:
                        stream.Seek(fillDataForOctaveVer3, System.IO.SeekOrigin.Current);
                        break;
                    case 4:
                        stream.Seek(fillDataForOctaveVer4, System.IO.SeekOrigin.Current);                        
                        break;
                    case 5:
                        stream.Seek(fillDataForOctaveVer5, System.IO.SeekOrigin.Current);                        
                        break;
                    case 6:
                        stream.Seek(fillDataForOctaveVer6, System.IO.SeekOrigin.Current);
                        break;
                    case 7:                        
                        stream.Seek(fillDataForOctaveVer7, System.IO.SeekOrigin.Current);
                        break;
                }                                
            }
        }

        /// <summary>
        /// Creates, localizes and adds every named parameter that ReadParameterCollection and
        /// WriteParameterCollection look up, grouped by the version that introduced each field. A
        /// missing name would make those lookups fail.
        /// </summary>
        public static void CreateParameterCollection(ILocalizationManager lm, IParameterCollection paramCollection)
        {                     
            IParameter param;
            param = ParameterFactory.CreateParameter("SegmentStatus", ParameterDataType.Int16, 0);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            param = ParameterFactory.CreateParameter("StartDateTime", ParameterDataType.DateTime, 0);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            param = ParameterFactory.CreateParameter("StopDateTime", ParameterDataType.DateTime, 0);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            param = ParameterFactory.CreateParameter("ElapsedTime", ParameterDataType.TimeSpan, 0);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);            
            param = ParameterFactory.CreateParameter("OLpct", ParameterDataType.Int16, 0);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            param = ParameterFactory.CreateParameter("PersistentOverload", ParameterDataType.Boolean, 0);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            
            // The spectrum parameters are created with 1 as the last argument, where scalar fields
            // use 0.
            param = ParameterFactory.CreateParameter("PressureCPBLZeq", ParameterDataType.Int16, 1);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            param = ParameterFactory.CreateParameter("IntensityCPBLZeq", ParameterDataType.Int16, 1);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            param = ParameterFactory.CreateParameter("ResidualPIIndexCPB", ParameterDataType.Int16, 1);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);

            // New version 2
            param = ParameterFactory.CreateScalarParameter("SegmentAmbientTemperature", ParameterDataType.Double);            
            lm.Localize(param, param.Name);
            paramCollection.Add(param);

            param = ParameterFactory.CreateScalarParameter("SegmentAmbientPressure", ParameterDataType.Int32);        
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            
            param = ParameterFactory.CreateScalarParameter("SegmentTransducerPreampSerialNo", ParameterDataType.String);            
            lm.Localize(param, param.Name);
            param.Enabled = true;
            param.DefaultValue = "";
            paramCollection.Add(param);

            // The first entry, Unknown + 1, is also the default value set below.
            object[] sensitivityUnitEnumValues = new object[5] {
                SensitivityUnitEnum.Unknown + 1,
                SensitivityUnitEnum.Unknown,
                SensitivityUnitEnum.V_V,
                SensitivityUnitEnum.V_ms2,
                SensitivityUnitEnum.C_ms2 };

            param = ParameterFactory.CreateScalarParameter("SegmentTransducerSensitivityUnit", ParameterDataType.Enum, sensitivityUnitEnumValues);            
            lm.Localize(param, param.Name);
            param.Enabled = true;
            param.DefaultValue = SensitivityUnitEnum.Unknown + 1;
            paramCollection.Add(param); 

            param = ParameterFactory.CreateScalarParameter("SegmentTransducer1Used", ParameterDataType.String);            
            lm.Localize(param, param.Name);
            param.Enabled = true;
            param.DefaultValue = "";
            paramCollection.Add(param);

            param = ParameterFactory.CreateScalarParameter("SegmentTransducer1PressureCalibrationTime", ParameterDataType.DateTime);            
            lm.Localize(param, param.Name);
            paramCollection.Add(param);

            param = ParameterFactory.CreateScalarParameter("SegmentTransducer1PhaseCalibrationTime", ParameterDataType.DateTime);            
            lm.Localize(param, param.Name);
            paramCollection.Add(param);            

            param = ParameterFactory.CreateScalarParameter("SegmentTransducer1CalibrationSensitivity", ParameterDataType.Double);            
            lm.Localize(param, param.Name);
            paramCollection.Add(param);           

            param = ParameterFactory.CreateScalarParameter("SegmentTransducer2Used", ParameterDataType.String);
            lm.Localize(param, param.Name);
            param.Enabled = true;
            param.DefaultValue = "";
            paramCollection.Add(param);

            param = ParameterFactory.CreateScalarParameter("SegmentTransducer2PressureCalibrationTime", ParameterDataType.DateTime);            
            lm.Localize(param, param.Name);
            paramCollection.Add(param);

            param = ParameterFactory.CreateScalarParameter("SegmentTransducer2PhaseCalibrationTime", ParameterDataType.DateTime);            
            lm.Localize(param, param.Name);
            paramCollection.Add(param);            

            param = ParameterFactory.CreateScalarParameter("SegmentTransducer2CalibrationSensitivity", ParameterDataType.Double);            
            lm.Localize(param, param.Name);
            paramCollection.Add(param);

            // New version 3
            param = ParameterFactory.CreateParameter("ScanDifferenceCPB", ParameterDataType.Int16, 1);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            param = ParameterFactory.CreateParameter("ScanDifferenceZ", ParameterDataType.Int16, 0);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            param = ParameterFactory.CreateParameter("ScanDifferenceA", ParameterDataType.Int16, 0);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);

            // New version 4
            param = ParameterFactory.CreateParameter("ElapsedTimeScan1", ParameterDataType.TimeSpan, 0);
            lm.Localize(param, param.Name);            
            paramCollection.Add(param);

            // New version 5
            param = ParameterFactory.CreateParameter("FullScaleLevel", ParameterDataType.Double, 0);            
            lm.Localize(param, param.Name);
            paramCollection.Add(param);

            param = ParameterFactory.CreateParameter("MaxInputLevel", ParameterDataType.Double, 0);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);

            param = ParameterFactory.CreateParameter("FullScaleLevel-Ch2", ParameterDataType.Double, 0);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);

            param = ParameterFactory.CreateParameter("MaxInputLevel-Ch2", ParameterDataType.Double, 0);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            
            // New version 6
            object[] calibTypeEnumValues = new object[7] {
                PersistentDataCalibrationType.Unknown + 1,
                PersistentDataCalibrationType.Unknown,
                PersistentDataCalibrationType.External,                                                        
                PersistentDataCalibrationType.Check, 
                PersistentDataCalibrationType.PhaseCalib, 
                PersistentDataCalibrationType.PhaseVerify, 
                PersistentDataCalibrationType.PhaseCheck};

            param = ParameterFactory.CreateScalarParameter("SegmentCalibrationTypeCh1", ParameterDataType.Enum, calibTypeEnumValues);            
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            param = ParameterFactory.CreateScalarParameter("SegmentCalibrationTypeCh2", ParameterDataType.Enum, calibTypeEnumValues);            
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            
            object[] windscreenCorrectionEnumValues = new object[7] {
                WindScreenCorrection.NoCorrection, WindScreenCorrection.UA0237,
                WindScreenCorrection.UA0781, WindScreenCorrection.UA1070, WindScreenCorrection.UA1404,
                WindScreenCorrection.UA1650, WindScreenCorrection.UA1679};

            param = ParameterFactory.CreateScalarParameter("SegmentWindscreenCorrectionCh1", ParameterDataType.Enum, windscreenCorrectionEnumValues);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            param = ParameterFactory.CreateScalarParameter("SegmentWindscreenCorrectionCh2", ParameterDataType.Enum, windscreenCorrectionEnumValues);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);

            object[] rangeSettings = new object[2] {
                RangeSetting.Low, RangeSetting.High};

            param = ParameterFactory.CreateScalarParameter("SegmentRangeSettingCh1", ParameterDataType.Enum, rangeSettings);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
            param = ParameterFactory.CreateScalarParameter("SegmentRangeSettingCh2", ParameterDataType.Enum, rangeSettings);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);

            // New version 7
            param = ParameterFactory.CreateScalarParameter("SegmentSpacer", ParameterDataType.Double);
            lm.Localize(param, param.Name);
            paramCollection.Add(param);
        }

        /// <summary>
        /// Rewrites the file in the current layout when its saved version is older: all live
        /// segments are read, written to Temporary.sgm in the same folder, and the result is moved
        /// to folderPath + name, replacing any file there. This instance is closed afterwards and
        /// must be reopened to be used.
        /// </summary>
        public void ConvertData(string name) 
        {
            // Equal versions do nothing, so the file is never rewritten needlessly.
            if (File.Exists(fullPath) && currentVersion > savedVersion)
            {
                List<int> coordinates = SegmentCoordinates();
                List<SegmentRecording> segments = new List<SegmentRecording>();
                foreach (int coordinate in coordinates)
                {
                    // Because LookupRecording returns the first chunk for a coordinate, a
                    // duplicated coordinate yields copies of that first chunk.
                    segments.Add(LookupRecording(coordinate));
                }
                SIRecording tempRec = null;
                if (File.Exists(folderPath + "Temporary.sgm"))
                {                    
                    File.Delete(folderPath + "Temporary.sgm");
                }
                // Create writes the header and closes. Reopening with Open loads chunkSize 720 and
                // savedVersion 7, which CreateSegment needs.
                tempRec = GetRecording(folderPath + "Temporary.sgm", FileMode.Create);
                tempRec.Close();
                tempRec = GetRecording(folderPath + "Temporary.sgm", FileMode.Open);
                for (int i = 0; i < segments.Count; i++)
                {
                    // Each record gets its own zero-filled chunk before its fields are written
                    // into it.
                    tempRec.CreateSegment(segments[i].Coordinate);
                    tempRec.WriteSegmentRecording(segments[i]);
                }
                tempRec.Close();

                // The source is closed before the move, so name may be this file's own name.
                Close();

                string newName = folderPath + name;
                if (File.Exists(newName))
                {
                    File.Delete(newName);
                }
                File.Move(folderPath + "Temporary.sgm", newName);
            }
        }

        /// <summary>
        /// Copies all live segments into a new MemoryStream in the current layout; this runs for
        /// equal versions too. The caller gets the stream positioned after the last chunk, so it
        /// must seek to the start before reading it, and this instance is closed afterwards.
        /// </summary>
        public void ConvertData(out System.IO.Stream stream)
        {
            stream = null;
            if (File.Exists(fullPath) && currentVersion >= savedVersion)
            {
                List<int> coordinates = SegmentCoordinates();
                List<SegmentRecording> segments = new List<SegmentRecording>();
                foreach (int coordinate in coordinates)
                {
                    segments.Add(LookupRecording(coordinate));
                }
                SIRecording tempRec = null;
                stream = new MemoryStream();
                // Create writes the header and leaves the stream open at offset 4. Open then
                // rewinds and reads it back so the second instance has chunkSize 720, and both
                // instances share the one memory stream.
                tempRec = GetRecording(stream, FileMode.Create);
                tempRec = GetRecording(stream, FileMode.Open);
                for (int i = 0; i < segments.Count; i++)
                {
                    tempRec.CreateSegment(segments[i].Coordinate);
                    tempRec.WriteSegmentRecording(segments[i]);
                }

                // Only the source is closed; the memory stream stays open for the caller.
                Close();
            }
        }

        /// <summary>
        /// Fills surfaceInfo with every live segment, indexed by the two 16-bit halves of its
        /// coordinate. The chunk size is read from the header again and the stream advances chunk
        /// by chunk.
        /// </summary>
        public void ReadAll(ref SurfaceInfo surfaceInfo, IModel model)
        {            
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            reader.ReadInt16();                        
            int fixedChunkSize = reader.ReadInt16();            
            // A 4-byte header plus three 720-byte chunks is 2164 bytes; 2164 / 720 = 3. The header
            // is smaller than a chunk, so integer division counts only whole chunks.
            int totalSegments = (int)stream.Length / fixedChunkSize;

            int coordinate = -1;

            for (int i = 0; i < totalSegments; i++)
            {
                coordinate = reader.ReadInt32();                
                if (coordinate == coordinateDeleted)
                {
                    // Skips the rest of a deleted chunk, 716 bytes for 720-byte chunks, to land on
                    // the next coordinate.
                    stream.Seek(fixedChunkSize - 4, System.IO.SeekOrigin.Current);
                    continue;
                }
                else
                {
                    short upper;
                    short lower;
                    // A coordinate of 131077 splits into 2 and 5, which become the two indices.
                    UnpackInteger(coordinate, out upper, out lower);                    
                    SegmentRecording rec = new SegmentRecording();
                    rec.Coordinate = coordinate;
                    ReadSegmentRecording(ref rec);                    
                    //Make sure nothing wrong with the rec
                    SegmentInfo seg = new SegmentInfo(rec, model);
                    surfaceInfo[upper, lower] = new SegmentInfo(rec, model);                    
                }                
            }
        }
        
        /// <summary>
        /// Returns all live records in file order and then closes this instance, so it cannot be
        /// used afterwards.
        /// </summary>
        public List<SegmentRecording> ReadAll()
        {
            // Same whole-chunk count as the other overload, using the chunkSize read at Open.
            int totalSegments = (int)stream.Length / chunkSize;
            List<SegmentRecording> recordings = new List<SegmentRecording>();            
            int coordinate = -1;
            // Offset 4 is the first coordinate, just past the header.
            stream.Seek(4, System.IO.SeekOrigin.Begin);
            for (int i = 0; i < totalSegments; i++)
            {                
                coordinate = reader.ReadInt32();                
                if (coordinate == coordinateDeleted)
                {
                    // Skips the rest of the deleted chunk so the next read starts on a coordinate.
                    stream.Seek(chunkSize - 4, System.IO.SeekOrigin.Current);
                    continue;
                }
                else
                {
                    SegmentRecording rec = new SegmentRecording();
                    rec.Coordinate = coordinate;
                    ReadSegmentRecording(ref rec); 
                    recordings.Add(rec);
                }                
            }
            Close();
            return recordings;
        }

        /// <summary>
        /// Surface 1 and anything below it map to SegmentRecording.sgm; surface 3 maps to
        /// SegmentRecording3.sgm.
        /// </summary>
        public static string FileName(int surfaceNo)
        {
            lock (lockObj)
            {
                string name = "SegmentRecording";
                if (surfaceNo > 1)
                {
                    name = name + surfaceNo.ToString() + ".sgm";
                }
                else
                {
                    name += ".sgm";
                }
                return name;
            }
        }

        /// <summary>
        /// Places upper in the high 16 bits and adds lower; upper 2 with lower 5 gives 131077. The
        /// lower half is sign-extended before the addition, so this round-trips with UnpackInteger
        /// when lower is non-negative.
        /// </summary>
        protected int PackInteger(short upper, short lower)
        {
            return ((int)upper << 16) + (int)lower;
        }

        protected void UnpackInteger(int anInt32, out short upper, out short lower)
        {
            // An arithmetic shift keeps the sign of the high half; 131077 gives 2.
            upper = (short)(anInt32 >> 16);
            // Shifting left then right by 16 isolates the low 16 bits with sign extension; 131077
            // gives 5.
            lower = (short)(anInt32 << 16 >> 16);
        }
    }
}

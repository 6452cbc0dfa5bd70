using System;
using System.IO;
using System.Reflection;
using PRIROLOR.Platform.Data;
using Xunit;

namespace Tests.Platform
{
    /// <summary>Data descriptors: the records a recording stores them in, and the scaling of values.</summary>
    public class DataDescriptorTests
    {
        static byte[] Record(IDataDescriptor descriptor)
        {
            var stream = new MemoryStream();
            descriptor.Write(stream, 1000, 5);
            return stream.ToArray();
        }

        static ApplicationDataDescriptor ReadBack(byte[] bytes)
        {
            var stream = new MemoryStream(bytes);
            var first = new byte[DataDescriptorBase.DescriptorRecordLength];
            stream.Read(first, 0, first.Length);
            var read = new ApplicationDataDescriptor();
            Assert.False(read.Read(stream, first));
            return read;
        }

        [Fact]
        public void RecordRoundTripsAndRejectsCorruptedBytes()
        {
            // The strings span several records of 44 bytes.
            var written = new ApplicationDataDescriptor(DataDescriptorCategory.Other, 0, 1, "BasicEnv", "Template=SLM;Mode=Logging");
            byte[] bytes = Record(written);

            ApplicationDataDescriptor read = ReadBack(bytes);
            Assert.Equal(written, read);
            Assert.Equal("Template=SLM;Mode=Logging", read.ApplicationDataInfo);

            bytes[bytes.Length - 10] ^= 0x01;
            Assert.Throws<InvalidOperationException>(() => ReadBack(bytes));
        }

        [Fact]
        public void MeasurementStateRecordGivesTheLengthOfItsBody()
        {
            byte[] bytes = Record(new MeasurementStateDescriptor(true, 1, 2, 3, new DateTime(2024, 1, 1)));

            // The length follows the header at offset 32; the body is the version, the flag and four Int64 values.
            Assert.Equal(2 + 1 + 4 * 8, BitConverter.ToInt16(bytes, 32));
        }

        [Fact]
        public void InterpretationScalesLinearAndDb100Values()
        {
            var linear = new InterpretationDescriptor(DataDescriptorCategory.Signal, 0, 0, PhysicalQuantityType.Voltage,
                ConversionType.Linear, 0.5f, 10f, 1f);
            Assert.Equal(15f, linear.ToSIRepresentation(20f));
            Assert.Equal(20f, linear.ToInternalRepresentation(15f));

            // dB100 raw values count in 1/200 dB: 18000 is 90 dB, 10^9 times the reference in energy.
            var level = new InterpretationDescriptor(DataDescriptorCategory.Signal, 0, 0, PhysicalQuantityType.Voltage,
                ConversionType.dB100, 1f, 0f, 2f);
            Assert.Equal(2e9, level.ToSIRepresentation((short)18000), 0);
        }

        [Fact]
        public void ABufferThatWasNeverInitializedCanBeFinalized()
        {
            var buffer = new DataBuffer();
            // The finalizer is run here instead, where a failure shows without ending the process.
            GC.SuppressFinalize(buffer);
            typeof(DataBuffer).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(buffer, null);
        }
    }
}

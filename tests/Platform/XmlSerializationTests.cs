/*
 * Tests BKXmlSerializationUtil by writing elements under a Root element with an XmlTextWriter and
 * reading them back through a BKXmlTextReader positioned on Root. Reads follow the written order,
 * and each read names the element it expects. The last test registers a type with a writer and a
 * reader delegate and reads it back through three write and read pairs.
 */
using System;
using System.IO;
using System.Xml;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Platform
{
    /// <summary>XML serialization through BKXmlSerializationUtil and BKXmlTextReader.</summary>
    public class XmlSerializationTests
    {
        /// <summary>
        /// Wraps whatever body writes in a Root element and returns the text. Flush is needed so
        /// the writer's buffered output reaches the StringWriter before ToString.
        /// </summary>
        static string Write(Action<XmlTextWriter> body)
        {
            var text = new StringWriter();
            var writer = new XmlTextWriter(text);
            writer.WriteStartElement("Root");
            body(writer);
            writer.WriteEndElement();
            writer.Flush();
            return text.ToString();
        }

        static BKXmlTextReader ReaderOnRoot(string xml)
        {
            // The first Read moves onto the Root start element; the asserts check this before any
            // element reads begin.
            var reader = new BKXmlTextReader(new StringReader(xml));
            reader.Read();
            Assert.Equal("Root", reader.Name);
            return reader;
        }

        [Fact]
        public void ElementsAreReadBackWithTheirValues()
        {
            string xml = Write(w =>
            {
                BKXmlSerializationUtil.WriteElement(w, "On", true);
                BKXmlSerializationUtil.WriteElement(w, "Count", -42);
                BKXmlSerializationUtil.WriteElement(w, "Level", 93.25);
                // The text holds characters that must be escaped in XML and must come back
                // unchanged.
                BKXmlSerializationUtil.WriteElement(w, "Name", "Hall <2> & Co");
                // Writes a null string, which ReadElementStringWithNull returns as null.
                BKXmlSerializationUtil.WriteElementWithNull(w, "Note", null);
            });

            BKXmlTextReader reader = ReaderOnRoot(xml);
            Assert.True(BKXmlSerializationUtil.ReadElementBoolean(reader, "On"));
            Assert.Equal(-42, BKXmlSerializationUtil.ReadElementInt32(reader, "Count"));
            Assert.Equal(93.25, BKXmlSerializationUtil.ReadElementDouble(reader, "Level"));
            Assert.Equal("Hall <2> & Co", BKXmlSerializationUtil.ReadElementString(reader, "Name"));
            Assert.Null(BKXmlSerializationUtil.ReadElementStringWithNull(reader, "Note"));
        }

        [Fact]
        public void TypedElementsComeBackAsTheTypeThatWasWritten()
        {
            string xml = Write(w =>
            {
                // The type is stored with the value, so 7 is read back as int and 7.5 as double
                // rather than as text.
                BKXmlSerializationUtil.WriteElementWithType(w, "A", 7);
                BKXmlSerializationUtil.WriteElementWithType(w, "B", 7.5);
                BKXmlSerializationUtil.WriteElementWithType(w, "C", DayOfWeek.Friday);
            });

            BKXmlTextReader reader = ReaderOnRoot(xml);
            object a = BKXmlSerializationUtil.ReadElementWithType(reader, "A");
            object b = BKXmlSerializationUtil.ReadElementWithType(reader, "B");
            object c = BKXmlSerializationUtil.ReadElementWithType(reader, "C");

            Assert.IsType<int>(a);
            Assert.Equal(7, a);
            Assert.IsType<double>(b);
            Assert.Equal(7.5, b);
            Assert.Equal(DayOfWeek.Friday, c);
        }

        [Fact]
        public void ReadingAnElementUnderAnotherNameThrows()
        {
            BKXmlTextReader reader = ReaderOnRoot(Write(w => BKXmlSerializationUtil.WriteElement(w, "Count", 1)));

            // The next element is Count, so asking for Level throws instead of reading Count's
            // value.
            Assert.Throws<InvalidOperationException>(() => BKXmlSerializationUtil.ReadElementInt32(reader, "Level"));
        }

        public class Spot { public string Where; }

        /// <summary>
        /// Serializer delegate for Spot: writes only its Where field as a string element under the
        /// given name.
        /// </summary>
        static void WriteSpot(XmlTextWriter writer, string name, object value)
        {
            BKXmlSerializationUtil.WriteElement(writer, name, ((Spot)value).Where);
        }

        /// <summary>
        /// Deserializer delegate: content is ignored, and Where is read from a string element of
        /// the given name.
        /// </summary>
        static object ReadSpot(BKXmlTextReader reader, string name, object content)
        {
            return new Spot { Where = BKXmlSerializationUtil.ReadElementString(reader, name) };
        }

        [Fact]
        public void RegisteredTypesAreReadBackThroughTheirDeserializer()
        {
            // Registration is made through the static class, so the Spot writer and reader are
            // used by all three write calls below.
            BKXmlSerializationUtil.RegisterType("Spot", typeof(Spot), WriteSpot, ReadSpot);
            string xml = Write(w =>
            {
                // Three ways of writing Spot are each paired with the matching read call below:
                // plain, known type, and with the type name stored.
                BKXmlSerializationUtil.WriteElement(w, "A", new Spot { Where = "Hall" });
                BKXmlSerializationUtil.WriteElementWithKnownType(w, "B", typeof(Spot), new Spot { Where = "Foyer" });
                BKXmlSerializationUtil.WriteElementWithType(w, "C", new Spot { Where = "Stage" });
            });

            BKXmlTextReader reader = ReaderOnRoot(xml);
            Assert.Equal("Hall", BKXmlSerializationUtil.ReadElement<Spot>(reader, "A").Where);
            Assert.Equal("Foyer", ((Spot)BKXmlSerializationUtil.ReadElementWithKnownType(reader, "B", typeof(Spot))).Where);
            Assert.Equal("Stage", ((Spot)BKXmlSerializationUtil.ReadElementWithType(reader, "C")).Where);
        }
    }
}

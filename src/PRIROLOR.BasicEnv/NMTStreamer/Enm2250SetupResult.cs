using System;
using System.IO;
using System.Xml;

namespace NMTStreamer
{
    /// <summary>
    /// This class represents the validate setup result.
    /// </summary>
    public class Enm2250SetupResult : EnmReportBase
    {
        /// <summary>
        /// The time the result was calculated.
        /// </summary>
        protected Int64 m_TimeBegin;
        /// <summary>
        /// The validation result, written as the text of the ValidationResult element.
        /// </summary>
        protected String m_validationResult;
        /// <summary>
        /// The id of the setup.
        /// </summary>
        protected Guid m_id;

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="ent">This needs to be Enm2250SetupResult.</param>
        /// <param name="timeBegin">The time the validation result was calculated.</param>
        /// <param name="id">The id of this setup.</param>
        /// <param name="validationResult">The calculated validation result.</param>
        public Enm2250SetupResult(EnmNoiseTypes ent,
                                 long timeBegin,
                                 Guid id,
                                 String validationResult)
            : base(ent)
        {
            // The type must be exactly Enm2250SetupResult. The timestamp doubles as both ends of
            // the span.
            if (ent != EnmNoiseTypes.SETUP_RESULT_TYPE)
            {
                throw (new System.ArgumentException(ToString() + " " + ent));
            }
            m_TimeBegin = timeBegin;
            m_id = id;
            m_validationResult = validationResult;
        }

        public override long TimeBegin()
        {
            return m_TimeBegin;
        }

        public override long TimeEnd()
        {
            return m_TimeBegin;
        }

        /// <summary>
        /// Serializes the validation result as an XML document.
        /// </summary>
        /// <returns>The XML document as bytes.</returns>
        public override byte[] ToByteArray()
        {
            // The output takes the form <TerminalSetup id=".."
            // time=".."><ValidationResult>text</ValidationResult></TerminalSetup>. The time
            // attribute is the raw tick count as a decimal string, not a formatted date.
            XmlDocument vDoc = new XmlDocument();

            // XML declaration
            XmlDeclaration declaration = vDoc.CreateXmlDeclaration("1.0", "utf-8", "");

            // Create the root element
            XmlElement Result = vDoc.CreateElement("TerminalSetup");
            // The Guid is written in its default "D" form, for example
            // xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx.
            Result.SetAttribute("id", m_id.ToString());
            Result.SetAttribute("time", m_TimeBegin.ToString());
            XmlElement ValidationResult = vDoc.CreateElement("ValidationResult");
            // Create the text value of the element
            XmlText resultNode = vDoc.CreateTextNode(m_validationResult);
            ValidationResult.AppendChild(resultNode);
            // Create the xml document containing the root element
            vDoc.AppendChild(declaration);
            vDoc.AppendChild(Result);
            Result.AppendChild(ValidationResult);

            // XmlDocument.Save to a stream writes the encoding from the declaration, UTF-8, and
            // may prefix a byte order mark.
            using (MemoryStream ms = new MemoryStream())
            {
                // Save the document to the stream.
                vDoc.Save(ms);
                return ms.ToArray();
            }
        }
    }
}

/*
 * Splits XML text into element, end-element and text nodes, one node per Read, reading characters
 * through a 4096-char buffer filled from a TextReader. Read pulls characters through GetChar,
 * which refills the buffer by calling LoadBuffer. Name and Value are cut from the buffer, so they
 * are valid only until the next Read. Processing instructions and whitespace between nodes are
 * skipped, and attributes raise InvalidOperationException. Read never returns false: the end of
 * input ends parsing with EndOfStreamException.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace PRIROLOR.Platform.Utility {
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("BKPlatform.BKXmlTextReader")]
	[Guid("21B03D35-EFE2-4f27-86B3-08FC1E38F1E4")]
	[Description("Class emulating parts of the .NET XmlTextReader class")]
	public class BKXmlTextReader : IDisposable
	{
		private const int bufferMaxSize = 4096;
		private char[] buffer = new char[bufferMaxSize];
		private int bufferSize;
		private int bufferIndex;
		/// <summary>
		/// The current token is buffer[bufferStartIndex..bufferEndIndex); the end is exclusive.
		/// </summary>
		private int bufferStartIndex;
		private int bufferEndIndex;
		/// <summary>
		/// Set when the current text node contains '&amp;', so that Value decodes entities only
		/// when there are some.
		/// </summary>
		private bool ampersandFound;
		private bool isEmptyElement;
		private TextReader textReader;
		private XmlNodeType nodeType;
		private bool disposed;

		public BKXmlTextReader(String path) {
			textReader = new StreamReader(path);
		}

		public BKXmlTextReader(Stream stream) {
			textReader = new StreamReader(stream);
		}

		public BKXmlTextReader(TextReader reader) {
			// The reader given here is owned from now on: Close and Dispose close it.
			textReader = reader;
		}

		public void Close() {
			if (textReader != null) {
				textReader.Close();
			}
			textReader = null;
		}

		~BKXmlTextReader() {
			Dispose(false);
		}

		public void Dispose() {
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing) {
			lock(this) {
				if (!disposed) {
					if (textReader != null) {
						textReader.Close();
						}
					textReader = null;
					disposed = true;
					}
				}
		}

		/// <summary>
		/// Moves the current token down to index 0 before reading, so a refill keeps the characters
		/// that Name and Value still need. Example: start 4000 with size 4096 keeps 96 chars and
		/// reads up to 4000 more.
		/// </summary>
		private void LoadBuffer() {
			for (int i = bufferStartIndex; i < bufferSize; i++) {
				buffer[i - bufferStartIndex] = buffer[i];
			}
			bufferSize -= bufferStartIndex;
			bufferEndIndex -= bufferStartIndex;
			bufferIndex -= bufferStartIndex;
			bufferStartIndex = 0;
			// bufferIndex equals bufferSize here, because GetChar refills only once every buffered
			// char has been read.
			int numRead = textReader.Read(buffer, bufferIndex, bufferMaxSize - bufferSize);
			if (numRead <= 0) {
				throw new EndOfStreamException("BKXmlTextReader: End of stream");
			}
			bufferSize += numRead;
		}
		
		private char GetChar() {
			if (bufferIndex >= bufferSize) {
				LoadBuffer();
			}
			return buffer[bufferIndex++];
		}
		
		private void UngetChar() {
			bufferIndex--;
		}
		
		public bool Read() {
			ampersandFound = false;
			// The start is marked before whitespace is skipped, so a text node keeps its leading
			// whitespace: " hi<" gives the value " hi".
			bufferStartIndex = bufferIndex;
			char ch = GetChar();
			while (ch == ' ' || ch == '\r' || ch == '\n' || ch == '\t') {
				ch = GetChar();
			}
			if (ch == '<') {
				bufferStartIndex = bufferIndex;
				ch = GetChar();
				// A "<?...?>" block is skipped by scanning to '?' and then to '>', and Read then
				// recurses to return the next node.
				if (ch == '?') {
					ch = GetChar();
					while (ch != '?') {
						ch = GetChar();
					}
					while (ch != '>') {
						ch = GetChar();
					}
					return Read();
				}
				if (ch == '/') {
					nodeType = XmlNodeType.EndElement;
					bufferStartIndex = bufferIndex;
					ch = GetChar();
				}
				else {
					nodeType = XmlNodeType.Element;
				}
				// For "<item/>" the start is at 'i' and bufferEndIndex lands on '/', so Name is
				// "item".
				while (ch != '>' && ch != ' ' && ch != '/') {
					ch = GetChar();
				}
				bufferEndIndex = bufferIndex - 1;
				while (ch == ' ') {
					ch = GetChar();
				}
				isEmptyElement = false;
				if (ch == '/') {
					isEmptyElement = true;
					ch = GetChar();
				}
				// Anything else here, such as an attribute after the space, is rejected.
				if (ch != '>') {
					throw new InvalidOperationException(String.Format("Invalid character: '{0}' in XML element - expected: '>'", ch));
				}
			}
			else {
				nodeType = XmlNodeType.Text;
				while (ch != '<') {
					if (ch == '&') {
						ampersandFound = true;
					}
					ch = GetChar();
				}
				// Pushes the '<' back so that the next Read starts on the tag; bufferEndIndex
				// points at that '<' and so leaves it out.
				UngetChar();
				bufferEndIndex = bufferIndex;
			}
			return true;
		}

		public string Name {
			get {
				return new String(buffer, bufferStartIndex, bufferEndIndex - bufferStartIndex);
			}
		}
		
		public XmlNodeType NodeType {
			get {
				return nodeType;
			}
		}
		
		public bool IsEmptyElement {
			get {
				return isEmptyElement;
			}
		}
		
		public string Value {
			get {
				if (nodeType != XmlNodeType.Text) {
					return null;
				}
				if (!ampersandFound) {
					return new String(buffer, bufferStartIndex, bufferEndIndex - bufferStartIndex);
				}
				else {
					char ch;
					char[] destBuffer = new char[bufferEndIndex - bufferStartIndex + 1];
					int source = bufferStartIndex;
					int target = 0;
					bool read = false;
					// 'x' means no letter after '&' yet; that first letter picks the escape.
					char escape = 'x';
					int escapeStart = 0;
					while (source<bufferEndIndex) {
						ch = buffer[source++];
						if (ch == '&') {
							read = true;
							escape = 'x';
							escapeStart = source;
						}
						else if (!read) {
							destBuffer[target++] = ch;
						}
						else if (ch == ';') {
							// The entity leaves out '&' and ';': "&apos;" gives "apos". That is
							// how it is told apart from "&amp;", since both start with 'a'.
							string entity = new String(buffer, escapeStart, source - 1 - escapeStart);
							// An escape whose first letter matches no case writes nothing and is
							// dropped.
							switch (escape) {
								case 'l':
									destBuffer[target++] = '<';
									break;
								case 'g':
									destBuffer[target++] = '>';
									break;
								case 'a':
									destBuffer[target++] = entity == "apos" ? '\'' : '&';
									break;
								case 'q':
									destBuffer[target++] = '"';
									break;
								case '#':
									// "#x41" is parsed as hex and "#65" as decimal, and both give
									// "A". Bad digits throw FormatException.
									int code = entity.StartsWith("#x", StringComparison.Ordinal) ? Convert.ToInt32(entity.Substring(2), 16) : Convert.ToInt32(entity.Substring(1));
									string decoded = Char.ConvertFromUtf32(code);
									decoded.CopyTo(0, destBuffer, target, decoded.Length);
									target += decoded.Length;
									break;
							}
							read = false;
						}
						else if (escape == 'x') {
							escape = ch;
						}
					}
					if (read) {
						throw new InvalidOperationException("Text node ended in the middle of a '&..;' escape");
					}
					return new String(destBuffer, 0, target);
				}
			}
		}
	}
}

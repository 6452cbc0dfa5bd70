/*
 * Splits a unit expression string into tokens, one per NextToken call: operators, signed numbers,
 * prefixes and units looked up in their tables, free names, whitespace, errors and end of text.
 * Changing Text, Prefixes or Units marks the lexer as not reset. The next NextToken call or
 * NextPos write then runs ResetAnalyser, which rewinds to position 0 and reads the culture's
 * decimal and sign characters. State kept between calls lets a superscript exponent span two calls
 * and stops two prefixes in a row. Floating-number patterns are compiled once per culture key and
 * shared by all instances.
 */
namespace PRIROLOR.Platform.Utility {
  using System;
  using System.Collections;
  using System.Diagnostics;
  using System.Globalization;
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Xml.Serialization;


  [ClassInterface(ClassInterfaceType.None)]
  [Guid("C59EE4C7-3983-45fa-94D9-0F7344533396"), ProgId("BKPlatform.UnitLexer")]
  public class UnitLexer
  {
    /// <summary>
    /// Marks that no character is stored in m_prevCh or m_prevPrevCh.
    /// </summary>
    private const char NullCh = '\0';
    private static Regex regexInteger;
    /// <summary>
    /// Shared by all instances; the key is the decimal, positive and negative sign strings joined,
    /// and the value is the matching floating-number Regex.
    /// </summary>
    private static Hashtable tableRegexFloat;

    private IUnitPrefixTable m_unitPrefixTable;
    private IUnitInfoTable m_unitInfoTable;
    private string m_text;
    private bool m_ignoreWhiteSpace;
    private object m_tokenValue;

    private CultureInfo m_cultureInfo;
    private bool m_isReset;

    private int m_lenText;
    private int m_nextPos;
    /// <summary>
    /// m_prevCh holds a superscript digit just emitted as Power so that the next call can emit its
    /// value; m_prevPrevCh holds the macron that negates it.
    /// </summary>
    private char m_prevCh;
    private char m_prevPrevCh;
    private bool m_prevTokenIsUnit;
    private bool m_prevTokenIsPrefix;
    private Regex m_regexFloating;
    private char m_chPeriod;
    private char m_chNegative;
    /// <summary>
    /// A space here means the culture has no positive sign.
    /// </summary>
    private char m_chPositive;

    private static PRIROLOR.Platform.Tools.Debug.TraceSwitch m_lexTrace;

    [XmlIgnore]
    public virtual IUnitPrefixTable Prefixes
    {
      get { return(m_unitPrefixTable); }
      set { if (m_unitPrefixTable != value) { m_unitPrefixTable = value; m_isReset = false; } }
    }

    [XmlIgnore]
    public virtual IUnitInfoTable Units
    {
      get { return(m_unitInfoTable); }
      set { if (m_unitInfoTable != value) { m_unitInfoTable = value; m_isReset = false; } }
    }

    [XmlIgnore]
    public virtual bool IgnoreWhiteSpace
    {
      get { return(m_ignoreWhiteSpace); }
      set { m_ignoreWhiteSpace = value; }
    }

    [XmlIgnore]
    public virtual int NextPos
    {
      // Positions are only meaningful after a reset has read the current text.
      get { if (!m_isReset) { throw new InvalidOperationException("UnitLexer.NextPos - Lexical analyser has not been started"); }; return(m_nextPos); }
      // The value must lie inside the current text. The reset has to come first because
      // ResetAnalyser sets the position to 0, which would overwrite the new value.
      set { if (value < 0 || value >= m_text.Length) { throw new ArgumentException("UnitLexer.NextPos - Invalid value for the next position"); }; if (!m_isReset) { ResetAnalyser(); }; m_nextPos = value; }
    }

    [XmlIgnore]
    public virtual string Text
    {
      get { return(m_text); }
      // Surrounding whitespace is trimmed, and any change makes the next call start again from the
      // beginning.
      set { if (m_text != value) { m_text = value.Trim(); m_isReset = false; } }
    }

    [XmlIgnore]
    public virtual object TokenValue
    {
      get { return(m_tokenValue); }
    }

    /// <summary>
    /// Returns the next token and stores its value in TokenValue: int or double for numbers,
    /// IUnitPrefix for Prefix, IUnitInfo for unit tokens, a string for Name and Error, a char for
    /// WhiteSpace, and null for operators and Eot.
    /// </summary>
    public virtual UnitToken NextToken()
    {
      if (!m_isReset) { ResetAnalyser(); }

      UnitToken token = UnitToken.First;
      m_tokenValue = null;

      // A superscript digit read on the previous call was emitted as Power; its value now follows
      // as an Integer, negated if a macron came before it, so after m the text ¯² yields Power and
      // then Integer -2.
      switch (m_prevCh)
      {
      case (char)0xB9:
        token = UnitToken.Integer;
        m_tokenValue = (m_prevPrevCh == (char)0xAF) ? -1 : 1;
        break;
      case (char)0xB2:
        token = UnitToken.Integer;
        m_tokenValue = (m_prevPrevCh == (char)0xAF) ? -2 : 2;
        break;
      case (char)0xB3:
        token = UnitToken.Integer;
        m_tokenValue = (m_prevPrevCh == (char)0xAF) ? -3 : 3;
        break;
      default:
        break;
      }

      m_prevPrevCh = m_prevCh; // The character is only stored to be used in the logic stated above (0xAF)
      m_prevCh = NullCh;

      // First means no token yet. Operators set a token and continue only to leave the loop, while
      // a macron followed by a superscript continues with First so the superscript is read within
      // the same call.
      while (token == UnitToken.First)
        {
        RemoveWhitespace();
        if (m_nextPos < m_lenText)
          {
          char ch = m_text[m_nextPos];
          switch (ch)
            {
            case '*': // mulitplication (allow 'dot' here too due to serializing unit to text)
              token = UnitToken.Dot;
              m_nextPos++;
              continue;
            case '/': // division
              token = UnitToken.Slash;
              m_nextPos++;
              continue;
            case '(': // left-parenthesis
              token = UnitToken.LeftParenthesis;
              m_nextPos++;
              continue;
            case ')': // right-parenthesis
              token = UnitToken.RightParenthesis;
              m_nextPos++;
              continue;
            case '·': // mulitplication (another possible character)
              token = UnitToken.Dot;
              m_nextPos++;
              continue;
            case '^': // power of...
              token = UnitToken.Power;
              m_nextPos++;
              continue;
            case '¹':
              m_prevCh = ch;
              token = UnitToken.Power;
              m_nextPos++;
              continue;
            case '²':
              m_prevCh = ch;
              token = UnitToken.Power;
              m_nextPos++;
              continue;
            case '³':
              m_prevCh = ch;
              token = UnitToken.Power;
              m_nextPos++;
              continue;
            case '¯':
              m_prevPrevCh = ch;
              m_nextPos++;
              // A macron at the end of the text yields no token, and the loop then reports Eot.
              if (m_nextPos >= m_lenText) { continue; }

              ch = m_text[m_nextPos];
              if (ch == '¹' || ch == '²' || ch == '³') { continue; }

              token = UnitToken.Error;
              m_tokenValue = string.Format("UnitLexer.NextToken - Character: '{0}' at position: {1} must be followed by: '{2}', '{3}' or '{4}'", '¯', (m_nextPos - 1), '¹', '²', '³');
              m_nextPos++;
              continue;
            // These characters reach the name branch below like any other printable character.
            case '°':
            case '±':
            case '¸':
              break;
            default:
              break;
            }

          if (Char.IsWhiteSpace(ch))
            {
            token = UnitToken.WhiteSpace;
            m_tokenValue = ch;
            m_nextPos++;
            }
          else if (Char.IsDigit(ch) || (ch == (char)0xBD) || ((m_chPositive != ' ') && (ch == m_chPositive)) || (ch == m_chNegative)) // number
            {
            // A number may start with a digit, the 0xBD character, the culture's positive sign
            // (when it has one) or its negative sign. A leading sign is skipped and applied after
            // parsing.
            bool isNegative = ch == m_chNegative;
            if (((m_chPositive != ' ') && (ch == m_chPositive)) || (ch == m_chNegative)) { m_nextPos++; }

            string strNumber = GetNumber();
            token = DetermineNumberToken(strNumber);
            // A collected string matching neither pattern, such as "1.2.3", becomes an Error whose
            // value is that text.
            if (token == UnitToken.First)
              {
              token = UnitToken.Error;
              m_tokenValue = strNumber;
              }
            else
              {
              if (isNegative)
                {
                if (token == UnitToken.Integer) { m_tokenValue = -(int)m_tokenValue; }
                else if (token == UnitToken.Floating) { m_tokenValue = -(double)m_tokenValue; }
                }

              // In this mode a prefix directly after a number scales it: with a prefix whose Scale
              // is 3, the number 5 followed by that prefix gives Floating 5000.0. No unit has to
              // follow the prefix. Otherwise the number token and its value are restored.
              if ((UnitFactory.Modes & UnitModes.ParseLabshopPrefixWithNumber) != 0)
                {
                object prevTokenValue = m_tokenValue;
                UnitToken prevToken = token;

                if (DeterminePrefix(true) == UnitToken.Prefix)
                  {
                  UnitPrefix prefix = (UnitPrefix)m_tokenValue;
                  if (prevToken == UnitToken.Integer) { m_tokenValue = (int)prevTokenValue * Math.Pow(10.0, prefix.Scale); }
                  else if (prevToken == UnitToken.Floating) { m_tokenValue = (double)prevTokenValue * Math.Pow(10.0, prefix.Scale); }
                  token = UnitToken.Floating;
                  }
                else
                  {
                  m_tokenValue = prevTokenValue;
                  token = prevToken;
                  }
                }
              }
            }
          else if (!Char.IsControl(ch)) // name
            {
            // A prefix is not tried right after another prefix, so at most one prefix can precede
            // a unit.
            if (!m_prevTokenIsPrefix) { token = DeterminePrefix(false); }
            if (token == UnitToken.First) { token = DetermineUnit(); }
            if (token == UnitToken.First)
              {
              // Text that is neither a prefix nor a unit becomes a Name. A character that cannot
              // start a name is reported and skipped so that lexing can go on.
              string strName = GetName();
              if (strName.Length == 0)
                {
                token = UnitToken.Error;
                m_tokenValue = string.Format("UnitLexer.NextToken - Character: '{0}' at position: {1}", ch, m_nextPos.ToString(CultureInfo.InvariantCulture));
                m_nextPos++;
                }
              else
                {
                token = UnitToken.Name;
                m_tokenValue = strName;
                }
              }
            }
          else
            {
            token = UnitToken.Error;
            m_tokenValue = string.Format("UnitLexer.NextToken - Character: '{0}' at position: {1}", ch, m_nextPos.ToString(CultureInfo.InvariantCulture));
            m_nextPos++;
            }
          }
        else
          {
          // Once the text is used up, every later call returns Eot.
          token = UnitToken.Eot;
          }
        }

      if (m_lexTrace.TraceInfo)
      {
        PRIROLOR.Platform.Tools.Debug.Trace("UnitLexer.NextToken - token: " + token + ", tokenValue: " + ((m_tokenValue != null) ? m_tokenValue.ToString() : "<None>") + ", nextPos: " + m_nextPos.ToString(CultureInfo.InvariantCulture) + ", text: '" + m_text.Substring(m_nextPos) + "'");
      }

      // m_prevTokenIsPrefix is read by the next call to skip prefix matching; whitespace skipping
      // clears both flags.
      m_prevTokenIsUnit = (token == UnitToken.SIBasic) || (token == UnitToken.SIDerived) || (token == UnitToken.SIOther) || (token == UnitToken.Other);
      m_prevTokenIsPrefix = (token == UnitToken.Prefix);

      return(token);
    }

    /// <summary>
    /// Rewinds to the start and takes separator characters from the culture. It throws
    /// InvalidOperationException if the decimal separator or negative sign is not exactly one
    /// character, or if the positive sign is longer than one.
    /// </summary>
    private void ResetAnalyser()
    {
      m_lenText = m_text.Length;
      m_nextPos = 0;
      m_prevCh = NullCh;
      m_prevPrevCh = NullCh;
      m_prevTokenIsUnit = false;
      m_prevTokenIsPrefix = false;

      NumberFormatInfo numbers = m_cultureInfo.NumberFormat;

      string strDecimal = numbers.NumberDecimalSeparator;
      if (strDecimal.Length != 1) {
        throw new InvalidOperationException(string.Format("UnitLexer.ResetAnalyser - The culture dependent decimal period must be one character (current value: '{0}')", strDecimal));
      }

      string strPositive = numbers.PositiveSign;
      if (strPositive.Length > 1) {
        throw new InvalidOperationException(string.Format("UnitLexer.ResetAnalyser - The culture dependent positive sign for numbers must at most be one character (current value: '{0}')", strPositive));
      }

      string strNegative = numbers.NegativeSign;
      if (strNegative.Length != 1) {
        throw new InvalidOperationException(string.Format("UnitLexer.ResetAnalyser - The culture dependent negative sign for numbers must be exactly one character in size (current value: '{0}')", strNegative));
      }

      m_chPeriod = strDecimal[0];
      m_chPositive = (strPositive.Length == 1) ? strPositive[0] : ' ';
      m_chNegative = strNegative[0];

      string strKey = strDecimal+strPositive+strNegative;
      object table = tableRegexFloat[strKey];
      if (table == null) {
        // For the invariant culture the key is ".+-" and the pattern becomes
        // [0-9]+(\.[0-9]+)?((e|E)(\+|-)?[0-9]+)?: digits, an optional fraction, and an optional
        // exponent with an optional sign.
        string strTemplate = @"[0-9]+(\{0}[0-9]+)?(({1}|{2}){3}?[0-9]+)?";
        string strPattern = string.Format(strTemplate,
          m_chPeriod,
          'e',
          'E',
          ((m_chPositive != ' ') ? @"(\"+m_chPositive+"|"+m_chNegative+")" : m_chNegative.ToString()));


        m_regexFloating = new Regex(strPattern, RegexOptions.IgnoreCase);
        tableRegexFloat.Add(strKey, m_regexFloating);
      }
      else { m_regexFloating = (Regex)table; }

      m_isReset = true;
    }

    private void RemoveWhitespace()
    {
      if (m_ignoreWhiteSpace)
        {
        int startPos = m_nextPos;
        while (m_nextPos < m_lenText)
          {
          if (!Char.IsWhiteSpace(m_text[m_nextPos])) { break; }
          m_nextPos++;
          }

        // Skipped whitespace separates tokens, so after a prefix followed by a space the next name
        // is tested as a prefix again.
        if (startPos != m_nextPos)
          {
          m_prevTokenIsUnit = false;
          m_prevTokenIsPrefix = false;
          }
        }
    }

    /// <summary>
    /// Collects number characters from the current position without checking their order;
    /// DetermineNumberToken validates the result. An e or E is taken only if a digit or sign
    /// follows it, so "2em" stops before the e while "1.5e-3" is read whole.
    /// </summary>
    private string GetNumber()
    {
      bool hasDigit = false;
      StringBuilder strNumber = new StringBuilder();
      while (m_nextPos < m_lenText)
        {
        char ch = m_text[m_nextPos];
        if (Char.IsDigit(ch))
          {
          hasDigit = true;
          strNumber.Append(ch);
          m_nextPos++;
          }
        else if ((ch == 'e') || (ch == 'E'))
          {
          int nextPos = m_nextPos+1;
          if (nextPos >= m_lenText) { break; }

          char chNext = m_text[nextPos];
          bool isOK = Char.IsDigit(chNext);
          if (!isOK && (m_chPositive != ' ')) { isOK = (chNext == m_chPositive); }
          if (!isOK) { isOK = (chNext == m_chNegative); }

          if (!isOK) { break; }

          strNumber.Append(ch);
          m_nextPos = nextPos;
          }
        else if (ch == m_chPeriod)
          {
          hasDigit = true;
          strNumber.Append(m_chPeriod);
          m_nextPos++;
          }
        else if ((ch == m_chPositive) && (m_chPositive != ' '))
          {
          strNumber.Append(m_chPositive);
          m_nextPos++;
          }
        else if (ch == m_chNegative)
          {
          strNumber.Append(m_chNegative);
          m_nextPos++;
          }
        else if (ch == (char)0xBD)
          {
          // The 0xBD character always ends the number; with no digit or period before it, it is
          // written out as 0, the period and 5.
          if (hasDigit) { strNumber.Append(ch); }
          else
            {
            strNumber.Append('0');
            strNumber.Append(m_chPeriod);
            strNumber.Append('5');
            }
          m_nextPos++;
          break;
          }
        else { break; }
        }

      return(strNumber.ToString());
    }

    private string GetName()
    {
      StringBuilder strName = new StringBuilder();
      while (m_nextPos < m_lenText)
        {
        char ch = m_text[m_nextPos];
        // Digits count only after the first letter, so "m2" is one name but "2m" never starts one.
        if (!Char.IsLetter(ch) && !((strName.Length > 0) && Char.IsDigit(ch))) { break; }

        strName.Append(ch);
        m_nextPos++;
        }

      return(strName.ToString());
    }

    /// <summary>
    /// Integers are tried first, and a digit string too large for Int32 becomes Floating instead.
    /// Each match must span the whole string, because Match alone would also accept just its
    /// beginning.
    /// </summary>
    private UnitToken DetermineNumberToken(string strNumber)
    {
      UnitToken token = UnitToken.First;

      Match matchInteger = regexInteger.Match(strNumber);
      if (matchInteger.Success && (matchInteger.Length == strNumber.Length))
        {
        token = UnitToken.Integer;
        try { m_tokenValue = Int32.Parse(strNumber, m_cultureInfo.NumberFormat); }
        catch (OverflowException) { token = UnitToken.Floating; m_tokenValue = Double.Parse(strNumber, m_cultureInfo.NumberFormat); }
        }
      else
        {
        Match matchFloating = m_regexFloating.Match(strNumber);
        if (matchFloating.Success && (matchFloating.Length == strNumber.Length))
          {
          token = UnitToken.Floating;
          m_tokenValue = Double.Parse(strNumber, m_cultureInfo.NumberFormat);
          }
        }

      return(token);
    }

    /// <summary>
    /// Finds the longest prefix name at the current position, compared case-sensitively, with later
    /// entries winning ties; a match flagged NotPrefix is dropped. Unless noUnit is set, the prefix
    /// counts only if a unit that allows prefixes follows it, and the position is restored after
    /// this look-ahead. If the tables hold prefix "m" and unit "m", "mm" gives prefix m, but "m"
    /// alone leaves no unit after it and is read as the unit.
    /// </summary>
    private UnitToken DeterminePrefix(bool noUnit)
    {
      UnitToken token = UnitToken.First;

      if ((m_unitPrefixTable != null) && (m_nextPos < m_lenText))
        {
        char ch = m_text[m_nextPos];

        IUnitPrefix foundPrefix = null;
        int lenTable = m_unitPrefixTable.Count;
        for (int idxTable = 0; idxTable < lenTable; idxTable++)
          {
          IUnitPrefix prefix = m_unitPrefixTable[idxTable];

          string prefixName = prefix.Name;
          if ((prefixName.Length == 0) || (ch != prefixName[0])) { continue; }

          if (String.Compare(m_text, m_nextPos, prefixName, 0, prefixName.Length, false, m_cultureInfo) == 0)
            {
            if ((foundPrefix == null) || (prefixName.Length >= foundPrefix.Name.Length)) { foundPrefix = prefix; }
            }
          }

        if ((foundPrefix != null) && (foundPrefix.NotPrefix == true)) { foundPrefix = null; }
        if (foundPrefix != null)
          {
          int oldPos = m_nextPos;
          m_nextPos += foundPrefix.Name.Length;

          if (noUnit == false)
            {
            if (DetermineUnit() == UnitToken.First) { foundPrefix = null; }
            else
              {
              IUnitInfo unitInfo = (IUnitInfo)m_tokenValue;
              if (unitInfo.NoPrefix) { foundPrefix = null; }
              }
            }

          m_nextPos = oldPos;
          }

        // The unit look-ahead may have left an IUnitInfo in TokenValue, which is why TokenValue is
        // cleared when no prefix is accepted.
        if (foundPrefix != null)
          {
          m_nextPos += foundPrefix.Name.Length;
          token = UnitToken.Prefix;
          m_tokenValue = foundPrefix;
          }
        else { m_tokenValue = null; }
        }

      return(token);
    }

    /// <summary>
    /// Finds the longest unit name at the current position, honoring each unit's CaseSensitive
    /// flag. It advances past the name and maps its UnitType to the token of the same name, with
    /// TokenValue set to the IUnitInfo.
    /// </summary>
    private UnitToken DetermineUnit()
    {
      UnitToken token = UnitToken.First;

      if ((m_unitInfoTable != null) && (m_nextPos < m_lenText))
        {
        char ch = m_text[m_nextPos];

        IUnitInfo foundUnit = null;
        int lenTable = m_unitInfoTable.Count;
        for (int idxTable = 0; idxTable < lenTable; idxTable++)
          {
          IUnitInfo unit = m_unitInfoTable[idxTable];

          string unitName = unit.Name;

          if (unit.CaseSensitive) { if (ch != unitName[0]) { continue; } }
          else if (Char.ToUpper(ch) != Char.ToUpper(unitName[0])) { continue; }

          if (String.Compare(m_text, m_nextPos, unitName, 0, unitName.Length, !unit.CaseSensitive, m_cultureInfo) == 0)
            {
            if ((foundUnit == null) || (unitName.Length >= foundUnit.Name.Length)) { foundUnit = unit; }
            }
          }

        if (foundUnit != null)
          {
          m_nextPos += foundUnit.Name.Length;

          switch (foundUnit.Type)
            {
            case UnitType.SIBasic: token = UnitToken.SIBasic; break;
            case UnitType.SIDerived: token = UnitToken.SIDerived; break;
            case UnitType.SIOther: token = UnitToken.SIOther; break;
            case UnitType.Other: token = UnitToken.Other; break;
            default: PRIROLOR.Platform.Tools.Debug.Trace("Unknown UnitType reported - expected SIBasic, SIDerived, SIOther, or Other"); break;
            }

          if (token != UnitToken.First) { m_tokenValue = foundUnit; }
          }
        }

      return(token);
    }

    /// <summary>
    /// Both tables start null, so until they are set no prefixes or units are found and letters
    /// come back as Name tokens. Whitespace is skipped by default.
    /// </summary>
    public UnitLexer(CultureInfo cultureInfo)
    {
      if (cultureInfo == null) {
        throw new ArgumentNullException("cultureInfo", "UnitLexer constructor - 'cultureInfo' argument must not be 'null'");
      }
      m_tokenValue = null;
      m_cultureInfo = cultureInfo;
      m_unitPrefixTable = null;
      m_unitInfoTable = null;
      m_text = "";
      m_ignoreWhiteSpace = true;
    }

    public UnitLexer(string text, CultureInfo cultureInfo, UnitPrefixTable prefixes, UnitInfoTable units): this(cultureInfo)
    {
      Text = text;
      Prefixes = prefixes;
      Units = units;
    }

    /// <summary>
    /// The integer pattern allows digits only, since NextToken strips and applies signs itself.
    /// </summary>
    static UnitLexer()
    {
      tableRegexFloat = new Hashtable();

      string strInteger = @"[0-9]+";
      regexInteger = new Regex(strInteger, RegexOptions.IgnoreCase);

      m_lexTrace = new PRIROLOR.Platform.Tools.Debug.TraceSwitch("UnitLexer", "Lexical analysis of unit expressions (UnitLexer)");
    }
  }
}

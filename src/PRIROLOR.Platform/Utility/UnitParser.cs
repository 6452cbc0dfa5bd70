/*
 * Turns a unit specification string into a numeric factor, a list of unit parts with signed
 * exponents and a text without the number, and turns such parts back into a string. Parse drives a
 * recursive descent over tokens from UnitLexer. Each parenthesized group gets its own
 * UnitParseContext on a stack, and that context is merged into the outer one when the group
 * closes, scaled by the group's exponent. A unit whose info declares a reference parameter makes
 * the text after it be parsed into a separate reference context. Errors are sticky: the first
 * message is kept and every step then returns at once. Set Text, call Parse, then read the
 * results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;

using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility {
  /// <summary>
  /// Exposed to COM only through its interfaces, because of ClassInterfaceType.None, under the
  /// given ProgId and fixed Guid; COM clients that registered this class depend on that Guid.
  /// </summary>
  [
  ClassInterface( ClassInterfaceType.None ),
  ProgId( "BKPlatform.UnitParser" ),
  Guid( "74A02793-F3B3-48bf-BC0D-822D840C46F5" )
  ]
  public class UnitParser: IUnitParser, IUnitParserCOM {
    //----------------------------------
    //
    // Fields
    //
    //----------------------------------

    internal class UnitParseContext {
      /// <summary>
      /// The parser adds only UnitPart objects here, and PopParseContext relies on that when it
      /// casts them; Construct also accepts UnitExpressionPart entries.
      /// </summary>
      public ArrayList Parts;
      /// <summary>
      /// Leading factor of this context. A number token replaces it, and closed groups multiply or
      /// divide into it.
      /// </summary>
      public double Number;
      /// <summary>
      /// Set by the first '/' and never cleared, so every unit parsed later in the same context
      /// gets a negated exponent: 'm/s kg' gives m^1, s^-1 and kg^-1.
      /// </summary>
      public bool IsDenominator;
      /// <summary>
      /// Text of this context without its leading number; its spacing follows the source whitespace
      /// and Dot tokens.
      /// </summary>
      public string TextNoNumber;

      public UnitParseContext() {
        Parts = new ArrayList();
        // A factor of 1, so a spec without a leading number leaves the products in PopParseContext
        // unchanged.
        Number = 1;
        IsDenominator = false;
        TextNoNumber = "";
      }
    }

    private static ResourceManager m_resourceManager;
    // Unit properties
    private IUnitPrefixTable m_prefixTable;
    /// <summary>
    /// Both tables are copied into the lexer by the Prefixes and Units setters.
    /// </summary>
    private IUnitInfoTable m_unitInfoTable;
    // Unit state
    private string m_text;
    /// <summary>
    /// Culture used by Construct for the number and exponents, and by ParseExponent for the
    /// exponent text.
    /// </summary>
    private CultureInfo m_cultureInfo;
    /// <summary>
    /// Results copied from the top-level context at the end of Parse; after a reset and before
    /// Parse, Number is 1 and UnitParts is null.
    /// </summary>
    private string m_textNoNumber;
    private double m_number;
    private ArrayList m_parts;
    // Error message
    private bool m_errorOccurred;
    /// <summary>
    /// Holds only the first error's message; it is empty when no error occurred.
    /// </summary>
    private string m_message;
    // Parser state
    private UnitLexer m_unitLexer;
    /// <summary>
    /// One-token lookahead. It is First after a reset and Eot at the end of the text.
    /// </summary>
    private UnitToken m_nextToken;
    /// <summary>
    /// True when whitespace tokens were skipped before m_nextToken; it is used to reproduce single
    /// spaces in TextNoNumber.
    /// </summary>
    private bool m_interveningWhitespace;
    /// <summary>
    /// Part being built. After a closing parenthesis it is a fresh part that only carries the
    /// group's exponent.
    /// </summary>
    private UnitPart m_currentPart;
    private UnitParseContext m_currentContext;
    /// <summary>
    /// Outer contexts that wait for their parenthesized group to close.
    /// </summary>
    private Stack m_parseStack;
    private List<UnitParseContext> m_parameters;
    /// <summary>
    /// Context parsed for a reference parameter. ParseExpr sets it and Parse reads it.
    /// </summary>
    private UnitParseContext m_reference;

    /// <summary>
    /// Created in the static constructor; it gates the Debug.Trace calls made by each parse step.
    /// </summary>
    private static Debug.TraceSwitch m_parseTrace = null;

    //----------------------------------
    //
    // Properties
    //
    //----------------------------------

    [XmlIgnore()]
    public virtual string Text {
      get {
        return m_text;
      }
      set {
        // The text is stored trimmed. A new value clears all results and parser state, so Parse
        // must be called again before the results are read.
        if ( m_text != value ) {
          m_text = value.Trim();
          ResetAnalyser();
        }
      }
    }
    [XmlIgnore()]
    public virtual double Number {
      get {
        return m_number;
      }
    }
    [XmlIgnore()]
    public virtual ArrayList UnitParts {
      get {
        return m_parts;
      }
    }
    [XmlIgnore()]
    public virtual bool Error {
      get {
        return m_errorOccurred;
      }
    }
    /// <summary>
    /// Set by ParseExpr after the reference text is parsed, built through Construct and trimmed; it
    /// is set to null when the reference is missing.
    /// </summary>
    [XmlIgnore()]
    public virtual string ReferenceText {
      get;
      private set;
    }
    /// <summary>
    /// This and the other Reference values are set at the end of Parse: from the reference context
    /// when one was read, otherwise to null and 0.
    /// </summary>
    [XmlIgnore()]
    public virtual double ReferenceNumber {
      get;
      private set;
    }
    [XmlIgnore()]
    public virtual ArrayList ReferenceUnitParts {
      get;
      private set;
    }
    [XmlIgnore()]
    public virtual string ReferenceTextNoNumber {
      get;
      private set;
    }

    [XmlIgnore()]
    public virtual string Message {
      get {
        return m_message;
      }
    }

    //------------------------------
    //
    // Methods
    //
    //------------------------------

    /// <summary>
    /// Parse 'Text'
    /// </summary>
    /// <remarks>
    /// The syntax of a unit specification is:
    /// 
    /// UnitSpec ::= Number? Expr
    /// 
    /// Expr ::= Unit
    ///        | Expr Term
    ///        
    /// Term ::= Unit
    ///        | '*' Unit
    ///        | '/' Unit
    ///        
    /// Unit ::= Prefix? Name Exponent?
    ///        | '(' UnitSpec ')' Exponent?
    ///        
    /// Exponent ::= '^' Integer
    ///            | '^' Float
    /// </remarks>
    public virtual void Parse() {
      // Resets the state and loads the first token, so each parse method can inspect m_nextToken
      // without reading a token first.
      ResetAnalyser();
      GetNextToken();
      ParseSpec();
      // ParseSpec stops at ')' or at the end of the text, so an unmatched ')' at top level is
      // reported here as trailing text.
      if ( m_nextToken != UnitToken.Eot ) {
        SetError( 
          string.Format( "UnitParser.Parse - Text at end of unit specification found - {0}",
            m_nextToken.ToString() ) );       
      }
      // Results are taken from the current context even after an error, and that context may then
      // be an inner group. Check Error before using them.
      m_parts = m_currentContext.Parts;
      m_number = m_currentContext.Number;
      m_textNoNumber = m_currentContext.TextNoNumber;
      // Each '%Reference%' placeholder written by ParseUnit is replaced by ReferenceText. When the
      // reference has more than one part, the text is wrapped as '(' + ReferenceText + ')'.
      if ( m_reference != null ) {
        if ( m_reference.Parts.Count > 1 ) {
          m_textNoNumber = m_textNoNumber.Replace( "%Reference%", "(" + ReferenceText + ")" );
        } else {
          m_textNoNumber = m_textNoNumber.Replace( "%Reference%", ReferenceText );
        }
        this.ReferenceUnitParts = m_reference.Parts;
        this.ReferenceNumber = m_reference.Number;
        this.ReferenceTextNoNumber = m_reference.TextNoNumber.Trim();
      } else {
        this.ReferenceUnitParts = null;
        this.ReferenceNumber = 0;
        this.ReferenceTextNoNumber = null;
      }
      // In this mode UnitFactory rewrites the power notation of both texts, after the placeholders
      // are filled.
      if ( ( UnitFactory.Modes & UnitModes.ConstructLabshopUnits ) != 0 ) {
        m_textNoNumber = UnitFactory.TranslatePowersToLabshopUnitString( m_textNoNumber );
        if ( this.ReferenceTextNoNumber != null ) {
          this.ReferenceTextNoNumber = UnitFactory.TranslatePowersToLabshopUnitString( this.ReferenceTextNoNumber );
        }
      }
    }
    /// <summary>
    /// Same as the full overload with divisions allowed.
    /// </summary>
    public virtual string Construct( bool extractExponent, double number, ArrayList parts ) {
      return Construct( extractExponent, true, number, parts );
    }
    public virtual string Construct( bool extractExponent, bool allowDivisions,
                                     double number, ArrayList parts ) {
      // No reference parts are passed, so reference slots are filled from ReferenceText as the
      // last parse left it, and the number is always written.
      return Construct( extractExponent, allowDivisions, number, parts, 0, null, false );
    }
    /// <summary>
    /// Builds ' unit...' text in up to three passes. An optional pass finds a common exponent, a
    /// second pass writes units with positive exponents, and a third writes negative ones, after a
    /// '/' when positive ones exist and divisions are allowed. Expression parts are written in
    /// parentheses, and their Number is multiplied into the leading number. Example in the
    /// invariant culture: number 1, m^2 and s^-4 with extractExponent give '1 (m/s^2)^2'.
    /// </summary>
    public virtual string Construct( bool extractExponent, bool allowDivisions,
                                     double number, ArrayList parts,
                                     double referenceNumber, ArrayList referenceParts,
                                     bool skipRedundantNumberPrefix ) {
      NumberFormatInfo numberFormat = m_cultureInfo.NumberFormat;
      string referenceString = this.ReferenceText;
      string s;
      StringBuilder unitName;
      bool hasPositive;
      bool hasNegative;
      double commonExponent;
      bool negative;
      double exponentPart;
      double exponentExpression;
      double exponentPart2;
      double exponentExpression2;
      // A given reference is rendered first, without a leading 1, and replaces ReferenceText for
      // this call only.
      if ( referenceParts != null ) {
        s = Construct( extractExponent, allowDivisions, referenceNumber, referenceParts, 0, null, true );
        referenceString = s.Trim();
      }
      unitName = new StringBuilder();
      hasPositive = false;
      hasNegative = false;
      commonExponent = 1;
      // commonExponent becomes the smallest absolute exponent among named parts and non-empty
      // expressions. negative stays true only if all of those exponents are negative.
      if ( extractExponent ) {
        negative = true;
        commonExponent = double.MaxValue;
        foreach ( object part in parts ) {
          if ( part is UnitPart ) {
            UnitPart unitPart = (UnitPart)part;
            if ( unitPart.Name.Length > 0 ) {
              exponentPart = Math.Abs( unitPart.Exponent );
              if ( exponentPart < commonExponent ) {
                commonExponent = exponentPart;
              }
              if ( unitPart.Exponent >= 0 ) {
                negative = false;
              }
            }
          } else if ( part is UnitExpressionPart ) {
            UnitExpressionPart unitExpressionPart = (UnitExpressionPart)part;
            if ( unitExpressionPart.Expression.Length > 0 ) {
              exponentExpression = Math.Abs( unitExpressionPart.Exponent );
              if ( exponentExpression < commonExponent ) {
                commonExponent = exponentExpression;
              }
              if ( unitExpressionPart.Exponent >= 0 ) {
                negative = false;
              }
            }
          }
        }
        // Any exponent that is not a whole multiple of the candidate falls back to 1. For m^3 s^-2
        // the candidate is 2, IEEERemainder(3, 2) is -1, so nothing is factored out.
        foreach ( object part2 in parts ) {
          if ( commonExponent == 1 ) {
            break;
          }
          if ( part2 is UnitPart ) {
            UnitPart unitPart2 = (UnitPart)part2;
            if ( unitPart2.Name.Length > 0 ) {
              exponentPart2 = Math.Abs( unitPart2.Exponent );
              if ( Math.IEEERemainder( exponentPart2, commonExponent ) != 0 ) {
                commonExponent = 1;
              }
            }
          } else if ( part2 is UnitExpressionPart ) {
            UnitExpressionPart unitExpressionPart2 = (UnitExpressionPart)part2;
            if ( unitExpressionPart2.Expression.Length > 0 ) {
              exponentExpression2 = Math.Abs( unitExpressionPart2.Exponent );
              if ( exponentExpression2 < commonExponent ) {
                commonExponent = exponentExpression2;
              }
              if ( Math.IEEERemainder( exponentExpression2, commonExponent ) != 0 ) {
                commonExponent = 1;
              }
            }
          }
        }
        // With no named part or expression the candidate is still MaxValue, and every exponent
        // would be divided by it, so it falls back to 1.
        if ( commonExponent == double.MaxValue ) {
          commonExponent = 1;
        }
        // When all exponents are negative, a negative power is factored out: m^-2 s^-2 gives ' (m
        // s)^-2', and each inner exponent, -2/-2 = 1, is left unwritten.
        if ( commonExponent != 1 ) {
          if ( negative ) {
            commonExponent = -commonExponent;
          }
          extractExponent = true;
        } else {
          extractExponent = false;
        }
      }
      {
        bool exponentAppended = false;
        // Numerator pass. Each exponent is divided by commonExponent and written only when the
        // result is not 1. Each part starts with a space, which callers trim.
        foreach ( object part3 in parts ) {
          if ( part3 is UnitPart ) {
            UnitPart unitPart3 = (UnitPart)part3;
            if ( unitPart3.Exponent > 0 ) {
              hasPositive = true;
              unitName.Append( " " );
              if ( unitPart3.Prefix.Length != 0 ) {
                unitName.Append( unitPart3.Prefix );
              }
              unitName.Append( unitPart3.Name );
              if ( unitPart3.Exponent / commonExponent != 1 ) {
                unitName.AppendFormat( numberFormat, "^{0}", unitPart3.Exponent / commonExponent );
                exponentAppended = true;
              }
              // Each reference slot of a numerator unit is followed by the reference text; units
              // in the denominator pass get none.
              if ( unitPart3.Parameters != null ) {
                for ( int addedUnitParameterIndex = 0; addedUnitParameterIndex < unitPart3.Parameters.Length; addedUnitParameterIndex++ ) {
                  if ( (ParseParameters)unitPart3.Parameters[ addedUnitParameterIndex ] == ParseParameters.Reference ) {
                    unitName.AppendFormat( " {0}", referenceString );
                  }
                }
              }
            } else if ( unitPart3.Exponent < 0 ) {
              hasNegative = true;
            }
          } else if ( part3 is UnitExpressionPart ) {
            UnitExpressionPart unitExpressionPart3 = (UnitExpressionPart)part3;
            if ( unitExpressionPart3.Exponent > 0 ) {
              hasPositive = true;
              if ( unitExpressionPart3.Expression.Length > 0 ) {
                unitName.Append( " " );
                unitName.Append( '(' );
                unitName.Append( unitExpressionPart3.Expression );
                unitName.Append( ')' );
                if ( unitExpressionPart3.Exponent / commonExponent != 1 ) {
                  unitName.AppendFormat( numberFormat, "^{0}", unitExpressionPart3.Exponent / commonExponent );
                  exponentAppended = true;
                }
              }
              // Applied whether or not the expression text is empty.
              number *= unitExpressionPart3.Number;
            } else if ( unitExpressionPart3.Exponent < 0 ) {
              hasNegative = true;
            }
          }
        }
        // Denominator pass, over parts with negative exponents.
        if ( hasNegative ) {
          bool firstNegative = true;
          if ( hasPositive ) {
            if ( allowDivisions ) {
              unitName.Append( '/' );
            }
          }
          foreach ( object part4 in parts ) {
            if ( part4 is UnitPart ) {
              UnitPart unitPart4 = (UnitPart)part4;
              if ( unitPart4.Exponent < 0 ) {
                // The first unit after '/' gets no space, which gives 'm/s'; without a '/' every
                // unit is preceded by a space.
                if ( !firstNegative || !hasPositive || !allowDivisions ) {
                  unitName.Append( " " );
                }
                firstNegative = false;
                if ( unitPart4.Prefix.Length != 0 ) {
                  unitName.Append( unitPart4.Prefix );
                }
                unitName.Append( unitPart4.Name );
                // After a '/' the sign is dropped, so s^-2 is written 's^2'. Without a '/' the
                // negative exponent is written as it is, for example 'm s^-1'.
                if ( hasPositive && allowDivisions != false ) {
                  if ( unitPart4.Exponent / commonExponent != -1 ) {
                    unitName.AppendFormat( numberFormat, "^{0}", -unitPart4.Exponent / commonExponent );
                    exponentAppended = true;
                  }
                } else {
                  if ( unitPart4.Exponent / commonExponent != 1 ) {
                    unitName.AppendFormat( numberFormat, "^{0}", unitPart4.Exponent / commonExponent );
                    exponentAppended = true;
                  }
                }
              }
            } else if ( part4 is UnitExpressionPart ) {
              UnitExpressionPart unitExpressionPart4 = (UnitExpressionPart)part4;
              if ( unitExpressionPart4.Exponent < 0 ) {
                if ( unitExpressionPart4.Expression.Length > 0 ) {
                  if ( !firstNegative || !hasPositive || !allowDivisions ) {
                    unitName.Append( " " );
                  }
                  firstNegative = false;
                  unitName.Append( '(' );
                  unitName.Append( unitExpressionPart4.Expression );
                  unitName.Append( ')' );
                  if ( hasPositive && allowDivisions != false ) {
                    if ( unitExpressionPart4.Exponent / commonExponent != -1 ) {
                      unitName.AppendFormat( numberFormat, "^{0}", -unitExpressionPart4.Exponent / commonExponent );
                      exponentAppended = true;
                    }
                  } else {
                    if ( unitExpressionPart4.Exponent / commonExponent != 1 ) {
                      unitName.AppendFormat( numberFormat, "^{0}", unitExpressionPart4.Exponent / commonExponent );
                      exponentAppended = true;
                    }
                  }
                }
                number *= unitExpressionPart4.Number;
              }
            }
          }
        }
        // Index 1 skips the leading space. The parentheses are added when there are several parts
        // or an inner exponent was written, so the outer power does not bind to the last unit
        // alone.
        if ( extractExponent ) {
          if ( exponentAppended || parts.Count > 1 ) {
            unitName.Insert( 1, "(" );
            unitName.AppendFormat( numberFormat, ")^{0}", commonExponent );
          } else {
            unitName.AppendFormat( numberFormat, "^{0}", commonExponent );
          }
        }
        string unitString = unitName.ToString();
        if ( ( UnitFactory.Modes & UnitModes.ConstructLabshopUnits ) != UnitModes.None ) {
          unitString = UnitFactory.TranslatePowersToLabshopUnitString( unitString );
        }
        // A number of 1 is left out only on request; the reference rendering in this method makes
        // that request.
        if ( skipRedundantNumberPrefix && number == 1.0 ) {
          return unitString;
        } else {
          // The invariant culture uses round-trip 'R', so the number parses back to the same
          // double. Other cultures use general 'g' with their own decimal separator.
          string format = ( m_cultureInfo == CultureInfo.InvariantCulture )
                        ? "{0:R}{1}"
                        : "{0:g}{1}";
          NumberFormatInfo numberFormatInfo = ( m_cultureInfo.NumberFormat );
          string formatString = format;
          string stringToFormat = unitString;
          return string.Format( numberFormatInfo, formatString, number, stringToFormat );
        }
      }
    }
    [XmlIgnore()]
    public virtual string TextNoNumber {
      get {
        return m_textNoNumber;
      }
    }
    [XmlIgnore()]
    public virtual IUnitPrefixTable Prefixes {
      get {
        return m_prefixTable;
      }
      set {
        // The lexer gets the same table, so the parser and the lexer share one set of prefixes.
        m_prefixTable = value;
        m_unitLexer.Prefixes = value;
      }
    }
    [XmlIgnore()]
    public virtual IUnitInfoTable Units {
      get {
        return m_unitInfoTable;
      }
      set {
        // The lexer gets the same unit table.
        m_unitInfoTable = value;
        m_unitLexer.Units = value;
      }
    }

    /// <summary>
    /// Called by the Text setter and by Parse. Whitespace tokens are kept, so
    /// m_interveningWhitespace can copy spacing into TextNoNumber.
    /// </summary>
    private void ResetAnalyser() {
      m_unitLexer.IgnoreWhiteSpace = false;
      m_unitLexer.Text = m_text;
      m_number = 1;
      m_parts = null;
      m_errorOccurred = false;
      m_message = "";
      m_interveningWhitespace = false;
      // First marks that no token has been read yet.
      m_nextToken = UnitToken.First;
      m_parseStack = new Stack();
      m_parameters = new List<UnitParseContext>();
      NewParseContext();
      ResetUnitPart();
    }
    /// <summary>
    /// Skipped after an error, so pushes and pops stop from then on, and the current context stays
    /// where the error left it.
    /// </summary>
    private void NewParseContext() {
      if ( m_errorOccurred ) {
        return;
      }
      if ( m_currentContext != null ) {
        m_parseStack.Push( m_currentContext );
      }
      m_currentContext = new UnitParseContext();
    }
    /// <summary>
    /// Merges a closed group into its outer context. For '(2 m)^3' the inner context has Number 2
    /// and m^1; with group exponent 3 the outer gets m^3 and its Number is multiplied by 8. After a
    /// '/' the outer gets m^-3 instead, and its Number is divided by 8.
    /// </summary>
    private void PopParseContext() {
      if ( m_errorOccurred ) {
        return;
      }
      UnitParseContext poppedContext = m_currentContext;
      m_currentContext = (UnitParseContext)m_parseStack.Pop();
      foreach ( object poppedPart1 in poppedContext.Parts ) {
        // The cast holds because parts enter a context only through ParseUnitWithExponent1 or this
        // merge, and both add UnitPart objects.
        UnitPart poppedPart = (UnitPart)poppedPart1;
        if ( m_currentContext.IsDenominator ) {
          poppedPart.Exponent = -poppedPart.Exponent;
        }
        poppedPart.Exponent = poppedPart.Exponent * m_currentPart.Exponent;
        m_currentContext.Parts.Add( poppedPart );
      }
      if ( m_currentContext.IsDenominator ) {
        m_currentContext.Number /= Math.Pow( poppedContext.Number, m_currentPart.Exponent );
      } else {
        m_currentContext.Number *= Math.Pow( poppedContext.Number, m_currentPart.Exponent );
      }
      // The outer text already ends with '(', and the inner text ends with ')' and the group
      // exponent. So '(2 m)^3' yields '(m)^3'.
      m_currentContext.TextNoNumber += poppedContext.TextNoNumber;
      if ( m_parseTrace.TraceInfo ) {
        Debug.Trace( @"UnitParser.PopParseContext - new number: " + m_currentContext.Number.ToString( NumberFormatInfo.InvariantInfo ) );
      }
    }
    /// <summary>
    /// Pops without merging, which keeps the reference separate. m_currentPart is restored to the
    /// unit that declared the reference, so the ParseExpr loop over its parameters continues. The
    /// pop comes before the error check so it matches the push made before the reference was
    /// parsed.
    /// </summary>
    private UnitParseContext PopParseContextAndReturnValue() {
      UnitParseContext poppedContext = m_currentContext;
      m_currentContext = (UnitParseContext)m_parseStack.Pop();
      m_currentPart = (UnitPart)m_currentContext.Parts[ m_currentContext.Parts.Count - 1 ];
      if ( m_errorOccurred ) {
        return null;
      }
      return poppedContext;
    }
    /// <summary>
    /// Exponent and Number start at 1, so a unit or group without '^' counts once.
    /// </summary>
    private void ResetUnitPart() {
      m_currentPart = new UnitPart();
      m_currentPart.Exponent = 1;
      m_currentPart.Number = 1;
    }
    /// <summary>
    /// Only the first message is kept.
    /// </summary>
    private void SetError( string text ) {
      if ( m_errorOccurred ) {
        return;
      }
      m_errorOccurred = true;
      m_message = text;
    }

    /// <summary>
    /// Skips any run of whitespace and records whether one was seen. After an error the lookahead
    /// is no longer advanced.
    /// </summary>
    private void GetNextToken() {
      if ( m_errorOccurred ) {
        return;
      }
      m_interveningWhitespace = false;
      do {
        m_nextToken = m_unitLexer.NextToken();
        m_interveningWhitespace = m_interveningWhitespace || m_nextToken == UnitToken.WhiteSpace;
      } while ( m_nextToken == UnitToken.WhiteSpace );
      if ( m_nextToken == UnitToken.Error ) {
        SetError( 
          string.Format( "UnitParser.GetNextTolen - Illegal token found - error: {0}",
            m_unitLexer.TokenValue.ToString() ) );
      }
    }
    /// <summary>
    /// Replaces the context's Number rather than multiplying it.
    /// </summary>
    private void ParseNumber() {
      if ( m_nextToken == UnitToken.Integer || m_nextToken == UnitToken.Floating ) {
        if ( m_nextToken == UnitToken.Integer ) {
          m_currentContext.Number = (int)m_unitLexer.TokenValue;
        } else {
          m_currentContext.Number = (double)m_unitLexer.TokenValue;
        }
        if ( m_parseTrace.TraceInfo ) {
          Debug.Trace( @"UnitParser.ParseSpec - number found: " + m_currentContext.Number.ToString( NumberFormatInfo.InvariantInfo ) );
        }
        GetNextToken();
      } else {
        SetError( 
          string.Format( "UnitParser.ParseNumber - Expected to find an integer or float token - found: {0}",
            m_nextToken.ToString() ) );
      }
    }
    /// <summary>
    /// Reads any run of numbers, each replacing the last, and then one unit or group.
    /// </summary>
    private void ParseSingleUnitPart() {
      if ( m_errorOccurred ) {
        return;
      }
      bool firstPart = false;
      do {
        firstPart = false;
        switch ( m_nextToken ) {
          case UnitToken.Prefix:
          case UnitToken.SIBasic:
          case UnitToken.SIDerived:
          case UnitToken.SIOther:
          case UnitToken.Other:
          ParseUnitWithExponent1();
          break;
          case UnitToken.LeftParenthesis:
          ParseUnitWithExponent2();
          break;
          case UnitToken.Integer:
          case UnitToken.Floating:
          ParseNumber();
          firstPart = true;
          break;
          default:
          SetError( 
            string.Format( "UnitParser.UnitExp - Expected to find the start of a unit expression or to find a paranthesized expression - found: {0}",
              m_nextToken.ToString() ) );
          break;
        }
      } while ( firstPart );
    }
    /// <summary>
    /// Reads the reference text: units, groups, numbers and '/' until ')' or the end of the text,
    /// without consuming that token. A '/' hands the rest to ParseTerm2, which runs on through
    /// ParseTerm. A Dot token here falls into the error branch.
    /// </summary>
    private void ParseGroupingOfUnitParts() {
      if ( m_errorOccurred ) {
        return;
      }
      bool continueLoop = true;
      do {
        continueLoop = true;
        switch ( m_nextToken ) {
          case UnitToken.Prefix:
          case UnitToken.SIBasic:
          case UnitToken.SIDerived:
          case UnitToken.SIOther:
          case UnitToken.Other:
          ParseUnitWithExponent1();
          break;
          case UnitToken.LeftParenthesis:
          ParseUnitWithExponent2();
          break;
          case UnitToken.Integer:
          case UnitToken.Floating:
          ParseNumber();
          break;
          case UnitToken.Slash:
          ParseTerm2();
          break;
          case UnitToken.RightParenthesis:
          case UnitToken.Eot:
          continueLoop = false;
          break;
          default:
          continueLoop = false;
          SetError( 
            string.Format( "UnitParser.UnitExp - Expected to find the start of a unit expression or to find a paranthesized expression - found: {0}",
              m_nextToken.ToString() ) );
          break;
        }
      } while ( continueLoop );
    }
    /// <summary>
    /// A spec may be a bare number or empty, and both leave Parts empty without an error. The
    /// leading number is read here directly, so a spec without one keeps Number 1.
    /// </summary>
    private void ParseSpec() {
      if ( m_errorOccurred ) {
        return;
      }
      if ( m_nextToken == UnitToken.Integer || m_nextToken == UnitToken.Floating ) {
        if ( m_nextToken == UnitToken.Integer ) {
          m_currentContext.Number = (int)m_unitLexer.TokenValue;
        } else {
          m_currentContext.Number = (double)m_unitLexer.TokenValue;
        }
        if ( m_parseTrace.TraceInfo ) {
          Debug.Trace( @"UnitParser.ParseSpec - number found: " + m_currentContext.Number.ToString( NumberFormatInfo.InvariantInfo ) );
        }
        GetNextToken();
      }
      if ( m_nextToken != UnitToken.RightParenthesis && m_nextToken != UnitToken.Eot ) {
        ParseExpr();
      }
      // Trimmed so the space copied from the whitespace after the number is dropped: '2 m' gives
      // 'm'.
      m_currentContext.TextNoNumber = m_currentContext.TextNoNumber.Trim();
    }
    private void ParseExpr() {
      if ( m_errorOccurred ) {
        return;
      }
      // Only the first unit of an expression has its reference slots parsed here. Later units
      // reach ParseUnit through ParseTerm, which writes only their placeholders.
      switch ( m_nextToken ) {
        case UnitToken.LeftParenthesis:
        case UnitToken.Prefix:
        case UnitToken.SIBasic:
        case UnitToken.SIDerived:
        case UnitToken.SIOther:
        case UnitToken.Other:
        ParseUnitWithExponent();
        // For each reference slot, the rest of the text up to ')' or the end is parsed into its
        // own context. That context then becomes the reference, and its text is built at once for
        // ReferenceText. After an error NewParseContext pushes nothing, so no reference is read.
        if ( m_currentPart.Parameters != null ) {
          for ( int parameterIndex = 0; parameterIndex < m_currentPart.Parameters.Length; parameterIndex++ ) {
            if ( !m_errorOccurred && (ParseParameters)m_currentPart.Parameters[ parameterIndex ] == ParseParameters.Reference ) {
              NewParseContext();
              ParseGroupingOfUnitParts();
              m_reference = PopParseContextAndReturnValue();
              if ( m_reference == null ) {
                Console.WriteLine( "" );
              }
              else if ( m_reference.Parts.Count == 0 ) {
                ReferenceText = null;
                SetError( 
                  string.Format( "UnitParser.ParseExpr - The unit string '{0}' required a reference parameter for the unit part: '{1}', but the reference parameter was not found.",
                    Text, m_currentPart.Name ) );
              } else {
                // Construct turns the reference back into text. For example, Number 1 with m and
                // s^-1 in the invariant culture gives '1 m/s'.
                string referenceString = Construct( false, m_reference.Number, m_reference.Parts );
                this.ReferenceText = referenceString.Trim();
              }
            }
          }
        }
        ParseTerm();
        break;
        case UnitToken.Name:
        SetError( 
          string.Format( "UnitParser.ParseExpr - Unrecognized unit name found: {0}",
            m_unitLexer.TokenValue.ToString() ) );
        break;
        default:
        SetError( 
          string.Format( "UnitParser.ParseExpr - Unexpected element (expected unit or left paranthesis) - found: {0}",
            m_nextToken.ToString() ) );
        break;
      }
    }
    /// <summary>
    /// Multiplication by a Dot, by a unit written next to the last one, or by a group goes to
    /// ParseTerm1, and '/' goes to ParseTerm2; ')' and the end of the text end the expression.
    /// ParseTerm1 and ParseTerm2 call back into ParseTerm, so each further term adds one level of
    /// recursion.
    /// </summary>
    private void ParseTerm() {
      if ( m_errorOccurred ) {
        return;
      }
      switch ( m_nextToken ) {
        case UnitToken.Dot:
        case UnitToken.LeftParenthesis:
        case UnitToken.Prefix:
        case UnitToken.SIBasic:
        case UnitToken.SIDerived:
        case UnitToken.SIOther:
        case UnitToken.Other:
        ParseTerm1();
        break;
        case UnitToken.Slash:
        ParseTerm2();
        break;
        case UnitToken.Power:
        case UnitToken.Integer:
        case UnitToken.Floating:
        SetError( 
          string.Format( "UnitParser.ParseTerm - Expected to find a prefix, a unit, a '/', or a left paranthesis - found: {0}",
            m_nextToken.ToString() ) );
        break;
        case UnitToken.Name:
        SetError( 
          string.Format( "UnitParser.ParseTerm - Expected to find a prefix, a unit, a '/', or a left paranthesis - found: {0}",
            m_unitLexer.TokenValue.ToString() ) );
        break;
        default:
        if ( m_parseTrace.TraceInfo ) {
          Debug.Trace( @"UnitParser.ParseTerm - end of unit expression" );
        }
        break;
      }
    }
    private void ParseTerm1() {
      if ( m_errorOccurred ) {
        return;
      }
      // A Dot is written as a space, so 'm.s' and 'm s' both give 'm s'.
      if ( m_nextToken == UnitToken.Dot ) {
        m_currentContext.TextNoNumber += " ";
        GetNextToken();
      }
      if ( m_parseTrace.TraceInfo ) {
        Debug.Trace( @"UnitParser.ParseTerm1 - unit multiplication found" );
      }
      ParseUnitWithExponent();
      ParseTerm();
    }
    private void ParseTerm2() {
      if ( m_errorOccurred ) {
        return;
      }
      // Callers enter only on a Slash. From here on IsDenominator stays set for the rest of this
      // context.
      if ( m_nextToken == UnitToken.Slash ) {
        m_currentContext.IsDenominator = true;
        if ( m_interveningWhitespace ) {
          m_currentContext.TextNoNumber += " ";
        }
        m_currentContext.TextNoNumber += '/';
        if ( m_parseTrace.TraceInfo ) {
          Debug.Trace( @"UnitParser.ParseTerm2 - unit division found" );
        }
        GetNextToken();
      } else {
        SetError( 
          string.Format( "ParseUnit.ParseTerm2 - Expected to find '/' - found: {0}",
            m_nextToken.ToString() ) );
      }
      ParseUnitWithExponent();
      ParseTerm();
    }
    /// <summary>
    /// Dispatches to a named unit or a parenthesized group; anything else, including a number, is
    /// an error.
    /// </summary>
    private void ParseUnitWithExponent() {
      if ( m_errorOccurred ) {
        return;
      }
      switch ( m_nextToken ) {
        case UnitToken.Prefix:
        case UnitToken.SIBasic:
        case UnitToken.SIDerived:
        case UnitToken.SIOther:
        case UnitToken.Other:
        ParseUnitWithExponent1();
        break;
        case UnitToken.LeftParenthesis:
        ParseUnitWithExponent2();
        break;
        case UnitToken.RightParenthesis:
        case UnitToken.Minus:
        case UnitToken.Integer:
        case UnitToken.Floating:
        default:
        SetError( 
          string.Format( "UnitParser.UnitExp - Expected to find the start of a unit expression or to find a paranthesized expression - found: {0}",
            m_nextToken.ToString() ) );
        break;
      }
    }
    private void ParseUnitWithExponent1() {
      if ( m_errorOccurred ) {
        return;
      }
      // A fresh part, so nothing from the previous unit carries over.
      ResetUnitPart();
      if ( m_nextToken == UnitToken.Prefix ||
           m_nextToken == UnitToken.SIBasic 
        || m_nextToken == UnitToken.SIDerived 
        || m_nextToken == UnitToken.SIOther 
        || m_nextToken == UnitToken.Other ) {
        ParseUnit();
        if ( m_nextToken == UnitToken.Power ) {
          ParseExponent();
        } else {
          m_currentPart.Exponent = 1;
        }
      } else {
        SetError( 
          string.Format( "UnitParser.ParseUnitExp1 - Expected to find the start of a unit (a prefix or a unit name) - found: {0}",
            m_nextToken.ToString() ) );
      }
      // The sign is applied after the exponent is read, so '/m^2' gives m^-2.
      if ( m_currentContext.IsDenominator ) {
        m_currentPart.Exponent = -m_currentPart.Exponent;
      }
      m_currentContext.Parts.Add( m_currentPart );
    }
    private void ParseUnitWithExponent2() {
      if ( m_errorOccurred ) {
        return;
      }
      // The '(' goes into the outer context's text. The contents, the closing ')' and any '^n' go
      // into the new inner context, and PopParseContext then joins them in that order.
      switch ( m_nextToken ) {
        case UnitToken.LeftParenthesis: {
          if ( m_interveningWhitespace ) {
            m_currentContext.TextNoNumber += " ";
          }
          m_currentContext.TextNoNumber += '(';
          GetNextToken();
          if ( m_nextToken == UnitToken.RightParenthesis ) {
            SetError( 
              string.Format( "ParseUnit.ParseUnitExp2 - Expected to find the start of a unit expression - found: {0}",
                m_nextToken.ToString() ) );
          }
          NewParseContext();
          ParseSpec();
          if ( m_nextToken != UnitToken.RightParenthesis ) {
            SetError( 
              string.Format( "UnitParser.ParseUnitExp2 - Expected to find a right parenthesis - found: {0}",
                m_nextToken.ToString() ) );
          }
          if ( m_interveningWhitespace ) {
            m_currentContext.TextNoNumber += " ";
          }
          m_currentContext.TextNoNumber += ')';
          GetNextToken();
          // The part reset here only carries the group's exponent for PopParseContext; it is never
          // added to Parts.
          ResetUnitPart();
          if ( m_nextToken == UnitToken.Power ) {
            ParseExponent();
          }
          PopParseContext();
        }
        break;
        default:
        SetError( 
          string.Format( "UnitParser.ParseUnitExp2 - Expected to find a left paranthesis - found: {0}",
            m_nextToken.ToString() ) );
        break;
      }
    }
    /// <summary>
    /// Without a prefix token the part gets the name that the prefix table holds for
    /// UnitSIPrefix.none.
    /// </summary>
    private void ParseUnit() {
      if ( m_errorOccurred ) {
        return;
      }
      if ( m_nextToken == UnitToken.Prefix ) {
        m_currentPart.Prefix = ( (UnitPrefix)m_unitLexer.TokenValue ).Name;
        if ( m_parseTrace.TraceInfo ) {
          Debug.Trace( @"UnitParser.ParseUnit - prefix found: " + m_unitLexer.TokenValue.ToString() );
        }
        if ( m_interveningWhitespace ) {
          m_currentContext.TextNoNumber += " ";
        }
        m_currentContext.TextNoNumber += m_currentPart.Prefix;
        GetNextToken();
      } else {
        m_currentPart.Prefix = m_prefixTable[ UnitSIPrefix.none ].Name;
      }
      if ( m_nextToken == UnitToken.SIBasic ||
           m_nextToken == UnitToken.SIDerived ||
           m_nextToken == UnitToken.SIOther ||
           m_nextToken == UnitToken.Other ) {
        IUnitInfo unitInfo = (IUnitInfo)m_unitLexer.TokenValue;
        m_currentPart.UnitInfo = unitInfo;
        // Parameters are copied onto the part so that ParseExpr and Construct can find its
        // reference slots.
        m_currentPart.Parameters = unitInfo.Parameters;
        if ( m_parseTrace.TraceInfo ) {
          Debug.Trace( @"UnitParser.ParseUnit - unit found: " + m_unitLexer.TokenValue.ToString() );
        }
        if ( m_interveningWhitespace ) {
          m_currentContext.TextNoNumber += " ";
        }
        m_currentContext.TextNoNumber += m_currentPart.Name;
        // Writes one ' %Reference%' placeholder per reference slot; Parse later replaces it with
        // the reference text.
        if ( m_currentPart.Parameters != null ) {
          for ( int referenceIndex = 0; referenceIndex < m_currentPart.Parameters.Length; referenceIndex++ ) {
            if ( (ParseParameters)m_currentPart.Parameters[ referenceIndex ] == ParseParameters.Reference ) {
              m_currentContext.TextNoNumber += " %Reference%";
            }
          }
        }
        GetNextToken();
      } else {
        SetError( 
          string.Format( "UnitParse.ParseUnit - Expected to find a unit name - found: {0}",
            m_nextToken.ToString() ) );
      }
    }
    /// <summary>
    /// Reads '^' and an integer or float into m_currentPart.Exponent. That is the unit's exponent,
    /// or, after ')', the group's.
    /// </summary>
    private void ParseExponent() {
      if ( m_errorOccurred ) {
        return;
      }
      if ( m_nextToken == UnitToken.Power ) {
        if ( m_interveningWhitespace ) {
          m_currentContext.TextNoNumber += " ";
        }
        m_currentContext.TextNoNumber += '^';
        GetNextToken();
        if ( m_nextToken == UnitToken.Integer || m_nextToken == UnitToken.Floating ) {
          if ( m_nextToken == UnitToken.Integer ) {
            m_currentPart.Exponent = (int)m_unitLexer.TokenValue;
          } else {
            m_currentPart.Exponent = (double)m_unitLexer.TokenValue;
          }
          if ( m_parseTrace.TraceInfo ) {
            Debug.Trace( @"UnitParser.ParseExponent - exponent found: " + m_currentPart.Exponent.ToString( NumberFormatInfo.InvariantInfo ) );
          }
          if ( m_interveningWhitespace ) {
            m_currentContext.TextNoNumber += " ";
          }
          // Written in the parser's culture, so 0.5 appears as '0,5' in a culture whose decimal
          // separator is a comma.
          m_currentContext.TextNoNumber += m_currentPart.Exponent.ToString( m_cultureInfo.NumberFormat );
          GetNextToken();
        } else {
          SetError( 
            string.Format( "UnitParser.ParseExponent - Expected to find the integer or float for an exponent - found: {0}",
              m_nextToken.ToString() ) );
        }
      } else {
        SetError( 
          string.Format( "UnitParser.ParseExponent - Expected to find a '^' - found: {0}",
            m_nextToken.ToString() ) );
      }
    }
    /// <summary>
    /// Starts with UnitFactory's shared default tables. ResetAnalyser leaves the parser ready for a
    /// Text assignment and a call to Parse.
    /// </summary>
    public UnitParser( CultureInfo cultureInfo ) {
      if ( cultureInfo == null ) {
        throw new ArgumentNullException( "cultureInfo",
          "UnitParser constructor - 'cultureInfo' argument must not be 'null'" );
      }
      m_cultureInfo = cultureInfo;
      m_text = "";
      m_textNoNumber = "";
      m_unitLexer = new UnitLexer( cultureInfo );
      this.Prefixes = UnitFactory.PrefixTableStatic;
      this.Units = UnitFactory.UnitTableStatic;
      ResetAnalyser();
    }
    public UnitParser( string text, CultureInfo cultureInfo ): this( cultureInfo ) {
      this.Text = text;
    }
    /// <summary>
    /// The tables are replaced after Text is set. Parse assigns the lexer text again before
    /// reading, by which time these tables are in place.
    /// </summary>
    public UnitParser( string text, CultureInfo cultureInfo,
                       IUnitPrefixTable prefixes, IUnitInfoTable units ): this( cultureInfo ) {
      if ( prefixes == null ) {
        throw new ArgumentNullException( "prefixes",
          "UnitParser constructor - 'prefixes' argument must not be 'null'" );
      }
      if ( units == null ) {
        throw new ArgumentNullException( "units",
          "UnitParser constructor - 'units' argument must not be 'null'" );
      }
      Text = text;
      Prefixes = prefixes;
      Units = units;
    }

    //--------------------
    //
    // UnitParser data
    //
    //--------------------

    static UnitParser () {
      m_resourceManager = new ResourceManager( typeof (UnitParser).Namespace + ".Unit-Standard",
        Assembly.GetExecutingAssembly() );
      // The switch named UnitParser controls the tracing of the grammar steps.
      m_parseTrace = new Debug.TraceSwitch( "UnitParser", "Grammar analysis of unit expressions (UnitParser)" );
    }
  }
}

/*
 * Fills a caller-supplied Hashtable with one keyboard layout per method: Latin American,
 * Lithuanian, Norwegian, Polish 214, Brazilian Portuguese and Serbian Latin. Each method adds the
 * same 50 keys, which are two-character lowercase hex strings from "02" to "56". Each value is a
 * tab-separated string whose first field is "0" or "1", followed by the characters for that key.
 * The methods share no state and only write into the table they are given. Hashtable.Add throws
 * ArgumentException on a key that is already present, so each table can receive only one of these
 * layouts.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace PRIROLOR.BasicEnv.Presentation
{
	public partial class CppKeyboardPanel : CppCompositeControl, IModalControl
	{

		/// <summary>
		/// Key tables for Latin-American keyboards.
		/// </summary>
		/// <param name="keyTable">Encoding-Scan ASCII on Keyboard</param>
		private void KeyTableLatinAmerican(Hashtable keyTable)
		{
			// In every row, "\x0" is kept as its own literal and joined with +. A C# \x escape
			// takes up to four hex digits, so writing "\x0" directly before text such as "a" in
			// the same literal would produce a different character (for example, "\x0a" is a
			// newline). A field that holds only that NUL character marks a position with no
			// character for this key.
			keyTable.Add("02", "0	1		!	" + "\x0" + "	" + "\x0" + "	"); // 1 && !
			// The value of key "03" is "0", then "2" and a double quote. The double quote is
			// written as \" inside the literal, so the stored string holds one quote character and
			// no backslash.
			keyTable.Add("03", "0	2		\"	" + "\x0" + "	" + "\x0" + "	"); // 2 && "
			keyTable.Add("04", "0	3		#	" + "\x0" + "	" + "\x0" + "	"); // 3 && #
			keyTable.Add("05", "0	4		$	" + "\x0" + "	" + "\x0" + "	"); // 4 && $
			keyTable.Add("06", "0	5		%	" + "\x0" + "	" + "\x0" + "	"); // 5 && %
			keyTable.Add("07", "0	6		&	" + "\x0" + "	" + "\x0" + "	"); // 6 && &
			keyTable.Add("08", "0	7		/	" + "\x0" + "	" + "\x0" + "	"); // 7 && /
			keyTable.Add("09", "0	8		(	" + "\x0" + "	" + "\x0" + "	");
			// Keys use lowercase hex, such as "0a" here. A Hashtable with default string keys
			// compares case-sensitively, so a lookup for "0A" would not find this entry.
			keyTable.Add("0a", "0	9		)	" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("0b", "0	0		=	" + "\x0" + "	" + "\x0" + "	");
			// "\\" is one backslash character. This row has a single tab between the apostrophe
			// and "?", while the digit rows above have two tabs after the digit, so field
			// positions differ between rows.
			keyTable.Add("0c", "0	'	?	" + "\x0" + "	" + "\\" + "	"); // ' && ?
			keyTable.Add("0d", "0	¿	¡	" + "\x0" + "	" + "\x0" + "	");
			// Letter keys have "1" as their first field, with the lowercase and uppercase letters
			// after it. Digit, punctuation and space keys in this method have "0".
			keyTable.Add("10", "1	q		Q		" + "\x0" + "	" + "@" + "	");
			keyTable.Add("11", "1	w		W		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("12", "1	e		E		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("13", "1	r		R		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("14", "1	t		T		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("15", "1	y		Y		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("16", "1	u		U		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("17", "1	i		I		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("18", "1	o		O		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("19", "1	p		P		" + "\x0" + "	" + "\x0" + "	");
			// Values such as "´@" and "¨@" are two characters: a mark followed by "@". They are
			// distinct from the lone "@" stored for key "10", and they are not single characters.
			keyTable.Add("1a", "0	´@	¨@	" + "\x0" + "	" + "\x0" + "	");
			// The tilde is written inside the closing literal instead of after a NUL, so this
			// string ends "\0\t~\t".
			keyTable.Add("1b", "0	+	*	" + "\x0" + "	~	");
			keyTable.Add("1e", "1	a		A		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("1f", "1	s		S		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("20", "1	d		D		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("21", "1	f		F		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("22", "1	g		G		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("23", "1	h		H		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("24", "1	j		J		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("25", "1	k		K		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("26", "1	l		L		" + "\x0" + "	" + "\x0" + "	");
			// The ñ key has "1" in its first field, like the a–z letter keys, and not "0" like the
			// other punctuation-position keys around it.
			keyTable.Add("27", "1	ñ	Ñ	" + "\x0" + "	" + "\x0" + "	");
			// Keys "28" and "2b" carry "^@" and "`@" after the NUL, which are the same
			// two-character form used on key "1a".
			keyTable.Add("28", "0	{	[	" + "\x0" + "	^@	");
			keyTable.Add("29", "0	|	°	" + "\x0" + "	¬	");
			keyTable.Add("2b", "0	}	]	" + "\x0" + "	`@	");
			keyTable.Add("2c", "1	z		Z		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("2d", "1	x		X		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("2e", "1	c		C		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("2f", "1	v		V		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("30", "1	b		B		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("31", "1	n		N		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("32", "1	m		M		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("33", "0	,	;	" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("34", "0	.	:	" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("35", "0	-	_	" + "\x0" + "	" + "\x0" + "	");
			// The space key stores actual space characters in its first three character positions.
			// Its string has fewer fields than the letter rows.
			keyTable.Add("39", "0	 	 	 	" + "\x0" + "	");
			keyTable.Add("56", "0	<	>	" + "\x0" + "	" + "\x0" + "	");
			// Key "53" is added after "56". A Hashtable does not keep insertion order, so the
			// order of these Add calls has no effect on lookups.
			keyTable.Add("53", "0	.	.	" + "\x0" + "	" + "\x0" + "	");
		}


        /// <summary>
        /// key tables for Lithuanian keyboards
        /// </summary>
        /// <param name="keyTable">Encoding-Scan ASCII on Keyboard</param>
        private void KeyTableLithuanian(Hashtable keyTable)
        {
            // Digit keys "02" through "09" have "1" in the first field and Lithuanian letters in
            // the first two character positions. The digit and its symbol come later. For example,
            // "02" yields the fields "1", "ą", "Ą", NUL, "1", empty, "!".
            keyTable.Add("02", "1	ą	Ą	" + "\x0" + "	1	" + "	!");
            keyTable.Add("03", "1	č	Č	" + "\x0" + "	2	" + "	@");
            keyTable.Add("04", "1	ę	Ę	" + "\x0" + "	3	" + "	#");
            keyTable.Add("05", "1	ė	Ė	" + "\x0" + "	4	" + "	$");
            keyTable.Add("06", "1	į	Į	" + "\x0" + "	5	" + "	%");
            keyTable.Add("07", "1	š	Š	" + "\x0" + "	6	" + "	^");
            keyTable.Add("08", "1	ų	Ų	" + "\x0" + "	7	" + "	&");
            keyTable.Add("09", "1	ū	Ū	" + "\x0" + "	8	" + "	*");
            // Keys "0a" and "0b" go back to "0" with the digit first, and they keep the digit
            // again after the NUL. Their strings end with a NUL instead of a tab.
            keyTable.Add("0a", "0	9		(	" + "\x0" + "	9	" + "	" + "\x0");
            keyTable.Add("0b", "0	0		)	" + "\x0" + "	0	" + "	" + "\x0");
            keyTable.Add("0c", "0	-	_	" + "\x0" + "	" + "\x0" + "	" + "\x0");
            // Key "0d" has no trailing NUL. Its string ends with "=" and "+" after the NUL, so it
            // is shorter than the neighbouring rows.
            keyTable.Add("0d", "1	ž	Ž	" + "\x0" + "	=	+");
            keyTable.Add("10", "1	q		Q		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("11", "1	w		W		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            // The letter "e" is the only a–z row in this method with a character (€) after its NUL
            // instead of another NUL.
            keyTable.Add("12", "1	e		E		" + "\x0" + "	€	" + "\x0");
            keyTable.Add("13", "1	r		R		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("14", "1	t		T		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("15", "1	y		Y		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("16", "1	u		U		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("17", "1	i		I		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("18", "1	o		O		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("19", "1	p		P		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            // Bracket, quote and slash keys in this method store US-style pairs such as "[" and
            // "{", each with "0" in the first field.
            keyTable.Add("1a", "0	[	{	" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("1b", "0	]	}	" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("1e", "1	a		A		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("1f", "1	s		S		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("20", "1	d		D		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("21", "1	f		F		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("22", "1	g		G		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("23", "1	h		H		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("24", "1	j		J		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("25", "1	k		K		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("26", "1	l		L		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("27", "0	;	:	" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("28", "0	'	\"	" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("29", "0	`	~	" + "\x0" + "	" + "\x0" + "	" + "\x0");
            // Keys "2b" and "56" both map to backslash and "|", so two different key codes produce
            // the same characters in this layout.
            keyTable.Add("2b", "0	\\	|	" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("2c", "1	z		Z		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("2d", "1	x		X		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("2e", "1	c		C		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("2f", "1	v		V		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("30", "1	b		B		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("31", "1	n		N		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("32", "1	m		M		" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("33", "0	,	<	" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("34", "0	.	>	" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("35", "0	/	?	" + "\x0" + "	" + "\x0" + "	" + "\x0");
            keyTable.Add("39", "0	 	 	 	" + "\x0" + "	" + "\x0");
            keyTable.Add("56", "0	\\	|	" + "\x0" + "	" + "\x0" + "	" + "\x0");
            // Key "53" yields a comma here, while the Latin American table gives a period for the
            // same key.
            keyTable.Add("53", "0	,	,	" + "\x0" + "	" + "\x0" + "	" + "\x0");
		}


		/// <summary>
		/// key tables for Norwegian keyboards
		/// </summary>
		/// <param name="keyTable">Encoding-Scan ASCII on Keyboard</param>
		private void KeyTableNorwegian(Hashtable keyTable)
		{
			// In this layout, digit rows "03" through "0b" put a character after the NUL: "@",
			// "£", "$", "€", "{", "[", "]" and "}". Rows "02" and "07" keep NUL there.
			keyTable.Add("02", "0	1		!	" + "\x0" + "	" + "\x0" + "	"); // 1 && !
			keyTable.Add("03", "0	2		\"	" + "\x0" + "	@" + "	");
			keyTable.Add("04", "0	3		#	" + "\x0" + "	£" + "	");
			// The shifted position of "4" is "¤", and "$" moves to the position after the NUL.
			keyTable.Add("05", "0	4		¤	" + "\x0" + "	$" + "	");
			keyTable.Add("06", "0	5		%	" + "\x0" + "	€" + "	");
			keyTable.Add("07", "0	6		&	" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("08", "0	7		/	" + "\x0" + "	" + "{" + "	");
			keyTable.Add("09", "0	8		(	" + "\x0" + "	[" + "	");
			keyTable.Add("0a", "0	9		)	" + "\x0" + "	]" + "	");
			keyTable.Add("0b", "0	0		=	" + "\x0" + "	}" + "	");
			keyTable.Add("0c", "0	+	?	" + "\x0" + "	" + "\x0" + "	");
			// Key "0d" has a backslash first and two-character "@"-suffixed values after it. Every
			// other key in this range has plain single characters.
			keyTable.Add("0d", "0	\\	`@	" + "\x0" + "	´@" + "	");
			keyTable.Add("10", "1	q		Q		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("11", "1	w		W		" + "\x0" + "	" + "\x0" + "	");
			// The letter "e" also carries "€" after its NUL, so the euro sign is reachable from
			// both "06" and "12" in this table.
			keyTable.Add("12", "1	e		E		" + "\x0" + "	€" + "	");
			keyTable.Add("13", "1	r		R		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("14", "1	t		T		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("15", "1	y		Y		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("16", "1	u		U		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("17", "1	i		I		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("18", "1	o		O		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("19", "1	p		P		" + "\x0" + "	" + "\x0" + "	");
			// The keys "1a", "27" and "28" hold å, ø and æ. Each has "1" in the first field, like
			// the a–z letters.
			keyTable.Add("1a", "1	å	Å	" + "\x0" + "	" + "\x0" + "	");
			// Every character position on key "1b" holds an "@"-suffixed value, "¨@", "^@" and
			// "~@". No plain character is stored for this key.
			keyTable.Add("1b", "0	¨@	^@	" + "\x0" + "	~@	");
			keyTable.Add("1e", "1	a		A		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("1f", "1	s		S		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("20", "1	d		D		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("21", "1	f		F		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("22", "1	g		G		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("23", "1	h		H		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("24", "1	j		J		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("25", "1	k		K		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("26", "1	l		L		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("27", "1	ø	Ø	" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("28", "1	æ	Æ	" + "\x0" + "	" + "\x0" + "	");
			// Key "29" maps to "|" and "§". In this layout the pipe is reached from this key, not
			// from "2b" or "56".
			keyTable.Add("29", "0	|	§	" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("2b", "0	'	*	" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("2c", "1	z		Z		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("2d", "1	x		X		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("2e", "1	c		C		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("2f", "1	v		V		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("30", "1	b		B		" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("31", "1	n		N		" + "\x0" + "	" + "\x0" + "	");
			// The letter "m" carries "µ" after its NUL. It is the only a–z row in this method
			// besides "e" with a non-NUL value there.
			keyTable.Add("32", "1	m		M		" + "\x0" + "	µ	");
			keyTable.Add("33", "0	,	;	" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("34", "0	.	:	" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("35", "0	-	_	" + "\x0" + "	" + "\x0" + "	");
			keyTable.Add("39", "0	 	 	 	" + "\x0" + "	");
			keyTable.Add("56", "0	<	>	" + "\x0" + "	" + "\x0" + "	");
			// As in the Lithuanian table, key "53" yields a comma.
			keyTable.Add("53", "0	,	,	" + "\x0" + "	" + "\x0" + "	");
		}


        /// <summary>
        /// key tables for PolishProgr. ó 214 keyboards
        /// </summary>
        /// <param name="keyTable">Encoding-Scan ASCII on Keyboard</param>
        private void KeyTablePolish214(Hashtable keyTable)
        {
            // The values after the NUL on rows "03" through "0d" are mostly "@"-suffixed pairs
            // such as "ˇ@" and "^@". Rows "02" and "08" hold plain "~" and "`".
            keyTable.Add("02", "0	1		!	" + "\x0" + "	~	"); // 1 && !
            keyTable.Add("03", "0	2		\"	" + "\x0" + "	ˇ@" + "	");
            keyTable.Add("04", "0	3		#	" + "\x0" + "	^@	");
            keyTable.Add("05", "0	4		¤	" + "\x0" + "	˘@	");
            keyTable.Add("06", "0	5		%	" + "\x0" + "	°@	");
            keyTable.Add("07", "0	6		&	" + "\x0" + "	˛@	");
            keyTable.Add("08", "0	7		/	" + "\x0" + "	`	");
            keyTable.Add("09", "0	8		(	" + "\x0" + "	·@	");
            keyTable.Add("0a", "0	9		)	" + "\x0" + "	´@	");
            keyTable.Add("0b", "0	0		=	" + "\x0" + "	˝@	");
            keyTable.Add("0c", "0	+	?	" + "\x0" + "	¨@	");
            keyTable.Add("0d", "0	'	*	" + "\x0" + "	¸@	");
            // The "\\" literal stores one backslash after the NUL of key "q". Key "w" stores "¦"
            // in the same position.
            keyTable.Add("10", "1	q		Q		" + "\x0" + "	" + "\\" + "	");
            keyTable.Add("11", "1	w		W		" + "\x0" + "	" + "¦" + "	");
            keyTable.Add("12", "1	e		E		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("13", "1	r		R		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("14", "1	t		T		" + "\x0" + "	" + "\x0" + "	");
            // Key "15" holds z/Z and key "2c" holds y/Y. This is the reverse of the Latin
            // American, Lithuanian and Norwegian tables, where "15" is y and "2c" is z.
            keyTable.Add("15", "1	z		Z		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("16", "1	u		U		" + "\x0" + "	" + "€" + "	");
            keyTable.Add("17", "1	i		I		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("18", "1	o		O		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("19", "1	p		P		" + "\x0" + "	" + "\x0" + "	");
            // Keys "1a", "1b", "28" and "2b" hold Polish letters in both character positions, such
            // as ż and ń, but have "0" in the first field. Key "27" (ł/Ł) has "1".
            keyTable.Add("1a", "0	ż	ń	" + "\x0" + "	" + "÷" + "	");
            keyTable.Add("1b", "0	ś	ć	" + "\x0" + "	" + "×" + "	");
            keyTable.Add("1e", "1	a		A		" + "\x0" + "	" + "\x0" + "	");
            // Keys "s" and "d" carry "đ" and "Đ" after their NUL, which are characters outside the
            // Polish letter set stored on other keys.
            keyTable.Add("1f", "1	s		S		" + "\x0" + "	" + "đ" + "	");
            keyTable.Add("20", "1	d		D		" + "\x0" + "	" + "Đ" + "	");
            keyTable.Add("21", "1	f		F		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("22", "1	g		G		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("23", "1	h		H		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("24", "1	j		J		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("25", "1	k		K		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("26", "1	l		L		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("27", "1	ł	Ł	" + "\x0" + "	" + "$" + "	");
            keyTable.Add("28", "0	ą	ę	" + "\x0" + "	" + "ß" + "	");
            // Key "29" stores "@"-suffixed values in both leading positions and NUL after them.
            keyTable.Add("29", "0	˛@	·@	" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("2b", "0	ó	ź	" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("2c", "1	y		Y		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("2d", "1	x		X		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("2e", "1	c		C		" + "\x0" + "	" + "\x0" + "	");
            // Keys "v" through "m" and "," and "." carry "@", "{", "}", "§", "<" and ">" after the
            // NUL. This is the same pattern as the Serbian Latin table.
            keyTable.Add("2f", "1	v		V		" + "\x0" + "	" + "@" + "	");
            keyTable.Add("30", "1	b		B		" + "\x0" + "	" + "{" + "	");
            keyTable.Add("31", "1	n		N		" + "\x0" + "	" + "}" + "	");
            keyTable.Add("32", "1	m		M		" + "\x0" + "	" + "§" + "	");
            keyTable.Add("33", "0	,	;	" + "\x0" + "	" + "<" + "	");
            keyTable.Add("34", "0	.	:	" + "\x0" + "	" + ">" + "	");
            keyTable.Add("35", "0	-	_	" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("39", "0	 	 	 	" + "\x0" + "	");
            keyTable.Add("56", "0	<	>	" + "\x0" + "	" + "\x0" + "	");
            // Key "53" yields a comma here.
            keyTable.Add("53", "0	,	,	" + "\x0" + "	" + "\x0" + "	");
        }


        /// <summary>
        /// Key tables for Portuguese Brazilian keyboards.
        /// </summary>
        /// <param name="keyTable"></param>
        private void KeyTablePortugueseBrazilian(Hashtable keyTable)
        {
            // Brazilian rows are shorter than those of the other layouts. Each string ends right
            // after the value that follows the NUL, with no trailing tab. Key "02" therefore ends
            // with "\0\t¹".
            keyTable.Add("02", "0	1		!	" + "\x0" + "	¹"); // 1 && !
            keyTable.Add("03", "0	2		@	" + "\x0" + "	²"); // 2 && @
            keyTable.Add("04", "0	3		#	" + "\x0" + "	³"); // 3 && #
            keyTable.Add("05", "0	4		$	" + "\x0" + "	£"); // 4 && $
            keyTable.Add("06", "0	5		%	" + "\x0" + "	¢"); // 5 && %
            // The shifted position of "6" is the two-character "¨@", and "¬" follows the NUL.
            keyTable.Add("07", "0	6		¨@	" + "\x0" + "	¬"); // 6 && ¨
            keyTable.Add("08", "0	7		&	" + "\x0" + "	" + "\x0"); // 7 && &
            keyTable.Add("09", "0	8		*	" + "\x0" + "	" + "\x0"); // 8 && *
            keyTable.Add("0a", "0	9		(	" + "\x0" + "	" + "\x0"); // 9 && (
            keyTable.Add("0b", "0	0		)	" + "\x0" + "	" + "\x0");
            keyTable.Add("0c", "0	-	_	" + "\x0" + "	" + "\x0");
            keyTable.Add("0d", "0	=	+	" + "\x0" + "	§");
            // The letters "q", "w" and "e" carry "/", "?" and "°" after the NUL. The other a–z
            // keys hold NUL there, except "c".
            keyTable.Add("10", "1	q		Q		" + "\x0" + "	/");
            keyTable.Add("11", "1	w		W		" + "\x0" + "	?");
            keyTable.Add("12", "1	e		E		" + "\x0" + "	°");
            keyTable.Add("13", "1	r		R		" + "\x0" + "	" + "\x0");
            keyTable.Add("14", "1	t		T		" + "\x0" + "	" + "\x0");
            keyTable.Add("15", "1	y		Y		" + "\x0" + "	" + "\x0");
            keyTable.Add("16", "1	u		U		" + "\x0" + "	" + "\x0");
            keyTable.Add("17", "1	i		I		" + "\x0" + "	" + "\x0");
            keyTable.Add("18", "1	o		O		" + "\x0" + "	" + "\x0");
            keyTable.Add("19", "1	p		P		" + "\x0" + "	" + "\x0");
            // Key "1a" holds "´@" and "`@", and key "28" holds "~@" and "^@". Both keys have "0"
            // in the first field.
            keyTable.Add("1a", "0	´@	`@	" + "\x0" + "	" + "\x0");
            keyTable.Add("1b", "0	[	{	" + "\x0" + "	ª");
            keyTable.Add("1e", "1	a		A		" + "\x0" + "	" + "\x0");
            keyTable.Add("1f", "1	s		S		" + "\x0" + "	" + "\x0");
            keyTable.Add("20", "1	d		D		" + "\x0" + "	" + "\x0");
            keyTable.Add("21", "1	f		F		" + "\x0" + "	" + "\x0");
            keyTable.Add("22", "1	g		G		" + "\x0" + "	" + "\x0");
            keyTable.Add("23", "1	h		H		" + "\x0" + "	" + "\x0");
            keyTable.Add("24", "1	j		J		" + "\x0" + "	" + "\x0");
            keyTable.Add("25", "1	k		K		" + "\x0" + "	" + "\x0");
            keyTable.Add("26", "1	l		L		" + "\x0" + "	" + "\x0");
            // The ç key has "1" in the first field, like the a–z letters.
            keyTable.Add("27", "1	ç	Ç	" + "\x0" + "	" + "\x0");
            keyTable.Add("28", "0	~@	^@	" + "\x0" + "	" + "\x0");
            keyTable.Add("29", "0	'	\"	" + "\x0" + "	" + "\x0");
            keyTable.Add("2b", "0	]	}	" + "\x0" + "	º");
            keyTable.Add("2c", "1	z		Z		" + "\x0" + "	" + "\x0");
            keyTable.Add("2d", "1	x		X		" + "\x0" + "	" + "\x0");
            // Key "c" carries "₢" after its NUL. It is the only letter row after "e" in this
            // method with a non-NUL value there.
            keyTable.Add("2e", "1	c		C		" + "\x0" + "	₢");
            keyTable.Add("2f", "1	v		V		" + "\x0" + "	" + "\x0");
            keyTable.Add("30", "1	b		B		" + "\x0" + "	" + "\x0");
            keyTable.Add("31", "1	n		N		" + "\x0" + "	" + "\x0");
            keyTable.Add("32", "1	m		M		" + "\x0" + "	" + "\x0");
            keyTable.Add("33", "0	,	<	" + "\x0" + "	" + "\x0");
            keyTable.Add("34", "0	.	>	" + "\x0" + "	" + "\x0");
            // Key "35" maps to ";" and ":". Here the semicolon is on this key, not on "33" as in
            // the Latin American and Norwegian tables.
            keyTable.Add("35", "0	;	:	" + "\x0" + "	" + "\x0");
            // The space row ends with the NUL itself and no tab, matching the shorter shape of the
            // rows above.
            keyTable.Add("39", "0	 	 	 	" + "\x0");
            keyTable.Add("56", "0	\\	|	" + "\x0" + "	" + "\x0");
            // Key "53" yields a comma, and key "56" stores backslash and "|".
            keyTable.Add("53", "0	,	,	" + "\x0" + "	" + "\x0");
        }


        /// <summary>
        /// key tables for Serbian Latin keyboards
        /// </summary>
        /// <param name="keyTable">Encoding-Scan ASCII on Keyboard</param>
        private void KeyTableSerbianLatin(Hashtable keyTable)
        {
            // The rows from "02" to "0d" match the Polish 214 layout after the NUL, except for
            // "˙@" on "09" where Polish has "·@". The shifted "4" here is "$" rather than "¤", and
            // the base of "0c" is an apostrophe.
            keyTable.Add("02", "0	1		!	" + "\x0" + "	" + "~" + "	"); // 1 && !
            keyTable.Add("03", "0	2		\"	" + "\x0" + "	" + "ˇ@" + "	");
            keyTable.Add("04", "0	3		#	" + "\x0" + "	" + "^@" + "	");
            keyTable.Add("05", "0	4		$	" + "\x0" + "	" + "˘@" + "	");
            keyTable.Add("06", "0	5		%	" + "\x0" + "	" + "°@" + "	");
            keyTable.Add("07", "0	6		&	" + "\x0" + "	" + "˛@" + "	");
            keyTable.Add("08", "0	7		/	" + "\x0" + "	" + "`" + "	");
            keyTable.Add("09", "0	8		(	" + "\x0" + "	" + "˙@" + "	");
            keyTable.Add("0a", "0	9		)	" + "\x0" + "	" + "´@" + "	");
            keyTable.Add("0b", "0	0		=	" + "\x0" + "	" + "˝@" + "	");
            keyTable.Add("0c", "0	'	?	" + "\x0" + "	" + "¨@" + "	");
            keyTable.Add("0d", "0	+	*	" + "\x0" + "	" + "¸@" + "	");
            // As in the Polish table, "q" and "w" carry backslash and "|" after the NUL, and key
            // "15" holds z while "2c" holds y.
            keyTable.Add("10", "1	q		Q		" + "\x0" + "	" + "\\" + "	");
            keyTable.Add("11", "1	w		W		" + "\x0" + "	" + "|" + "	");
            keyTable.Add("12", "1	e		E		" + "\x0" + "	" + "€" + "	");
            keyTable.Add("13", "1	r		R		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("14", "1	t		T		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("15", "1	z		Z		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("16", "1	u		U		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("17", "1	i		I		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("18", "1	o		O		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("19", "1	p		P		" + "\x0" + "	" + "\x0" + "	");
            // The keys "1a", "1b", "27", "28" and "2b" hold š, đ, č, ć and ž, and each has "1" in
            // the first field. The Polish table marks its equivalent keys "1a", "1b" and "28" with
            // "0".
            keyTable.Add("1a", "1	š	Š	" + "\x0" + "	" + "÷" + "	");
            keyTable.Add("1b", "1	đ	Đ	" + "\x0" + "	" + "×" + "	");
            keyTable.Add("1e", "1	a		A		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("1f", "1	s		S		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("20", "1	d		D		" + "\x0" + "	" + "\x0" + "	");
            // Keys "f" and "g" carry "[" and "]" after the NUL. In the Polish table the same
            // positions hold NUL.
            keyTable.Add("21", "1	f		F		" + "\x0" + "	" + "[" + "	");
            keyTable.Add("22", "1	g		G		" + "\x0" + "	" + "]" + "	");
            keyTable.Add("23", "1	h		H		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("24", "1	j		J		" + "\x0" + "	" + "\x0" + "	");
            // Keys "k" and "l" carry "ł" and "Ł" after the NUL. This layout has no other key that
            // stores those two letters.
            keyTable.Add("25", "1	k		K		" + "\x0" + "	" + "ł" + "	");
            keyTable.Add("26", "1	l		L		" + "\x0" + "	" + "Ł" + "	");
            keyTable.Add("27", "1	č	Č	" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("28", "1	ć	Ć	" + "\x0" + "	" + "ß" + "	");
            // Key "29" stores the two-character "‚@" first and a plain "~" second. This is the
            // only key in this method with an "@"-suffixed value outside the digit row.
            keyTable.Add("29", "0	‚@	~	" + "\x0" + "	" + "\x0" + "	");
            // Key "2b" carries "¤" after the NUL, while the shifted "4" on key "05" holds "$".
            keyTable.Add("2b", "1	ž	Ž	" + "\x0" + "	" + "¤" + "	");
            keyTable.Add("2c", "1	y		Y		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("2d", "1	x		X		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("2e", "1	c		C		" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("2f", "1	v		V		" + "\x0" + "	" + "@" + "	");
            keyTable.Add("30", "1	b		B		" + "\x0" + "	" + "{" + "	");
            keyTable.Add("31", "1	n		N		" + "\x0" + "	" + "}" + "	");
            keyTable.Add("32", "1	m		M		" + "\x0" + "	" + "§" + "	");
            keyTable.Add("33", "0	,	;	" + "\x0" + "	" + "<" + "	");
            keyTable.Add("34", "0	.	:	" + "\x0" + "	" + ">" + "	");
            keyTable.Add("35", "0	-	_	" + "\x0" + "	" + "\x0" + "	");
            keyTable.Add("39", "0	 	 	 	" + "\x0" + "	");
            keyTable.Add("56", "0	<	>	" + "\x0" + "	" + "\x0" + "	");
            // Key "53" yields a period, as in the Latin American table, while the Lithuanian,
            // Norwegian, Polish and Brazilian tables yield a comma.
            keyTable.Add("53", "0	.	.	" + "\x0" + "	" + "\x0" + "	");
        }
	}
}

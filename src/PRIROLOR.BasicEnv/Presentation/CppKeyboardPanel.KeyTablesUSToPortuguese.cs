using System.Collections;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation {
    public partial class CppKeyboardPanel : CppCompositeControl, IModalControl {

        /// <summary>
        /// Fills the caller's table with the US English layout. Keys are two-digit lowercase hex
        /// scan-code strings, such as "0a", and each value is a tab-separated string whose first
        /// field is "0" or "1". Hashtable.Add throws ArgumentException on a duplicate key, so the
        /// table must not already hold any of these scan codes, and no code may appear twice within
        /// one method.
        /// </summary>
        private void KeyTableUSEnglish(Hashtable keyTable) {
            // Number keys start with "0" while letter keys start with "1". This first field is the
            // caps-lock flag, so caps lock has no effect on the digits here.
            keyTable.Add("02", "0\t1\t\t!\t\0\t");	//key 1
            keyTable.Add("03", "0\t2\t\t@\t\0\t");	//key 2
            keyTable.Add("04", "0\t3\t\t#\t\0\t");	//key 3
            keyTable.Add("05", "0\t4\t\t$\t\0\t");	//key 4
            keyTable.Add("06", "0\t5\t\t%\t\0\t");	//key 5
            keyTable.Add("07", "0\t6\t\t^\t\0\t");	//key 6
            keyTable.Add("08", "0\t7\t\t&\t\0\t");	//key 7
            keyTable.Add("09", "0\t8\t\t*\t\0\t");	//key 8
            keyTable.Add("0a", "0\t9\t\t(\t\0\t");	//key 9
            keyTable.Add("0b", "0\t0\t\t)\t\0\t");	//key 0
            // Unlike the number rows, this entry has no empty field between the plain and shifted
            // characters. Any edit should copy the field layout of a neighbouring entry of the
            // same kind, not a generic pattern.
            keyTable.Add("0c", "0\t-\t_\t\0\t");	//key -
            keyTable.Add("0d", "0\t=\t+\t\0\t");	//key =
            keyTable.Add("10", "1\tq\t\tQ\t\t\0\t");	//key Q
            keyTable.Add("11", "1\tw\t\tW\t\t\0\t");	//key W
            keyTable.Add("12", "1\te\t\tE\t\t\0\t");	//key E
            keyTable.Add("13", "1\tr\t\tR\t\t\0\t");	//key R
            keyTable.Add("14", "1\tt\t\tT\t\t\0\t");	//key T
            keyTable.Add("15", "1\ty\t\tY\t\t\0\t");	//key Y
            keyTable.Add("16", "1\tu\t\tU\t\t\0\t");	//key U
            keyTable.Add("17", "1\ti\t\tI\t\t\0\t");	//key I
            keyTable.Add("18", "1\to\t\tO\t\t\0\t");	//key O
            keyTable.Add("19", "1\tp\t\tP\t\t\0\t");	//key P
            keyTable.Add("1a", "0\t[\t{\t\0\t");	//key [
            keyTable.Add("1b", "0\t]\t}\t\0\t");	//key ]            
            keyTable.Add("1e", "1\ta\t\tA\t\t\0\t");	//key A
            keyTable.Add("1f", "1\ts\t\tS\t\t\0\t");	//key S
            keyTable.Add("20", "1\td\t\tD\t\t\0\t");	//key D
            keyTable.Add("21", "1\tf\t\tF\t\t\0\t");	//key F
            keyTable.Add("22", "1\tg\t\tG\t\t\0\t");	//key G
            keyTable.Add("23", "1\th\t\tH\t\t\0\t");	//key H
            keyTable.Add("24", "1\tj\t\tJ\t\t\0\t");	//key J
            keyTable.Add("25", "1\tk\t\tK\t\t\0\t");	//key K
            keyTable.Add("26", "1\tl\t\tL\t\t\0\t");	//key L
            keyTable.Add("27", "0\t;\t:\t\0\t");	//key ;
            keyTable.Add("28", "0\t'\t\"\t\0\t");	//key ' (single quotes)
            keyTable.Add("29", "0\t`\t~\t\0\t");	//key ~
            keyTable.Add("2b", "0\t\\\t|\t\0\t");	//key ' (reverse slash)
            keyTable.Add("2c", "1\tz\t\tZ\t\t\0\t");	//key Z
            keyTable.Add("2d", "1\tx\t\tX\t\t\0\t");	//key X
            keyTable.Add("2e", "1\tc\t\tC\t\t\0\t");	//key C
            keyTable.Add("2f", "1\tv\t\tV\t\t\0\t");	//key V
            keyTable.Add("30", "1\tb\t\tB\t\t\0\t");	//key B
            keyTable.Add("31", "1\tn\t\tN\t\t\0\t");	//key N
            keyTable.Add("32", "1\tm\t\tM\t\t\0\t");	//key M
            keyTable.Add("33", "0\t,\t<\t\0\t");	//key ,
            keyTable.Add("34", "0\t.\t>\t\0\t");	//key .
            keyTable.Add("35", "0\t/\t?\t\0\t");	//key /
            // Space gives the same blank character in the plain, shifted and alternate fields, so
            // the key types a space whatever modifier is held.
            keyTable.Add("39", "0\t \t \t \t");	//key <SPACE>

            // Scan code 56 is an extra key beside the left shift key. On this layout it repeats
            // the backslash and pipe of scan code 2b.
            keyTable.Add("56", "0\t\\\t|\t\0\t");  // | (pipe)
            // Scan code 53 is the numpad decimal key. Plain and shifted both give '.' here, while
            // the Danish table gives ',' for the same code.
            keyTable.Add("53", "0\t.\t.\t\0\t");  // . (numpad)
        }

        /// <summary>
        /// Spanish entries carry one field more than the US ones, and that last field holds the
        /// alternate character, such as '|' on key 1 or '€' on E. "\0" marks a position with no
        /// character.
        /// </summary>
        private void KeyTableSpanish(Hashtable keyTable) {
            keyTable.Add("02", "0\t1\t\t!\t\0\t|\t");	
            keyTable.Add("03", "0\t2\t\t\"\t\0\t@\t");	
            keyTable.Add("04", "0\t3\t\t·\t\0\t#\t");	
            // An "@" placed directly after an accent character, as in "~@", "`@" and "^@", marks
            // it as a dead-key accent rather than a literal character. The "@" on key 2 stands
            // alone, so it remains an ordinary at-sign.
            keyTable.Add("05", "0\t4\t\t$\t\0\t~@\t");	
            keyTable.Add("06", "0\t5\t\t%\t\0\t€\t");	            
            keyTable.Add("07", "0\t6\t\t&\t\0\t¬\t");	
            keyTable.Add("08", "0\t7\t\t/\t\0\t\0\t");	
            keyTable.Add("09", "0\t8\t\t(\t\0\t\0\t");	
            keyTable.Add("0a", "0\t9\t\t)\t\0\t\0\t");	
            keyTable.Add("0b", "0\t0\t\t=\t\0\t\0\t");	
            keyTable.Add("0c", "0\t'\t?\t\0\t\0\t");	
            keyTable.Add("0d", "0\t¡\t¿\t\0\t\0\t");	            
            keyTable.Add("10", "1\tq\t\tQ\t\t\0\t\0\t");	
            keyTable.Add("11", "1\tw\t\tW\t\t\0\t\0\t");	
            keyTable.Add("12", "1\te\t\tE\t\t\0\t€\t");	
            keyTable.Add("13", "1\tr\t\tR\t\t\0\t\0\t");	
            keyTable.Add("14", "1\tt\t\tT\t\t\0\t\0\t");	
            keyTable.Add("15", "1\ty\t\tY\t\t\0\t\0\t");	
            keyTable.Add("16", "1\tu\t\tU\t\t\0\t\0\t");	
            keyTable.Add("17", "1\ti\t\tI\t\t\0\t\0\t");	
            keyTable.Add("18", "1\to\t\tO\t\t\0\t\0\t");	
            keyTable.Add("19", "1\tp\t\tP\t\t\0\t\0\t");	            
            keyTable.Add("1a", "0\t`@\t^@\t\0\t[\t");	
            keyTable.Add("1b", "0\t+\t*\t\0\t]\t");              
            keyTable.Add("1e", "1\ta\t\tA\t\t\0\t\0\t");	
            keyTable.Add("1f", "1\ts\t\tS\t\t\0\t\0\t");	
            keyTable.Add("20", "1\td\t\tD\t\t\0\t\0\t");	
            keyTable.Add("21", "1\tf\t\tF\t\t\0\t\0\t");	
            keyTable.Add("22", "1\tg\t\tG\t\t\0\t\0\t");	
            keyTable.Add("23", "1\th\t\tH\t\t\0\t\0\t");	
            keyTable.Add("24", "1\tj\t\tJ\t\t\0\t\0\t");	
            keyTable.Add("25", "1\tk\t\tK\t\t\0\t\0\t");	
            keyTable.Add("26", "1\tl\t\tL\t\t\0\t\0\t");	
            // ñ carries the caps-lock flag "1", so caps lock turns it into Ñ just as it does for
            // the Latin letters.
            keyTable.Add("27", "1\tñ\tÑ\t\0\t\0\t");	
            keyTable.Add("28", "0\t´@\t¨@\t\0\t{\t");	
            keyTable.Add("29", "0\tº\tª\t\0\t\\\t");	            
            keyTable.Add("2b", "1\tç\tÇ\t\0\t}\t");	
            keyTable.Add("2c", "1\tz\t\tZ\t\t\0\t\0\t");	
            keyTable.Add("2d", "1\tx\t\tX\t\t\0\t\0\t");	
            keyTable.Add("2e", "1\tc\t\tC\t\t\0\t\0\t");	
            keyTable.Add("2f", "1\tv\t\tV\t\t\0\t\0\t");	
            keyTable.Add("30", "1\tb\t\tB\t\t\0\t\0\t");	
            keyTable.Add("31", "1\tn\t\tN\t\t\0\t\0\t");	
            keyTable.Add("32", "1\tm\t\tM\t\t\0\t\0\t");	
            keyTable.Add("33", "0\t,\t;\t\0\t\0\t");	
            keyTable.Add("34", "0\t.\t:\t\0\t\0\t");	
            keyTable.Add("35", "0\t-\t_\t\0\t\0\t");	
            keyTable.Add("39", "0\t \t \t \t\0\t");	

            keyTable.Add("56", "0\t<\t>\t\0\t\0\t");  // | (pipe)
            keyTable.Add("53", "0\t.\t.\t\0\t\0\t");  // . (numpad)
            
        }

        /// <summary>
        /// French uses an AZERTY arrangement. The trailing comments name the key at the same
        /// position on a US keyboard, not the character produced. For example, scan code 10 gives
        /// 'a', and scan code 32 gives ',' rather than 'm'.
        /// </summary>
        private void KeyTableFrench(Hashtable keyTable) {
            // Each number-row key carries the flag "1", so with caps lock on the digit is
            // produced, and the plain character is the symbol. On key 1, for instance, '&' is
            // plain and '1' is shifted.
            keyTable.Add("02", "1\t&\t1\t\t\0\t\0\t");	// key 1
            keyTable.Add("03", "1\té\t2\t\t\0\t~@\t");	// key 2
            keyTable.Add("04", "1\t\"\t3\t\t\0\t#\t");	// key 3
            keyTable.Add("05", "1\t'\t4\t\t\0\t{\t");	// key 4
            keyTable.Add("06", "1\t(\t5\t\t\0\t[\t");	// key 5
            keyTable.Add("07", "1\t-\t6\t\t\0\t|\t");	// key 6
            keyTable.Add("08", "1\tè\t7\t\t\0\t`@\t");	// key 7
            keyTable.Add("09", "1\t_\t8\t\t\0\t\\\t");	// key 8
            keyTable.Add("0a", "1\tç\t9\t\t\0\t^\t");	// key 9
            keyTable.Add("0b", "1\tà\t0\t\t\0\t@\t");	// key 0
            keyTable.Add("0c", "1\t)\t°\t\0\t]\t");	// key )
            keyTable.Add("0d", "1\t=\t+\t\0\t}\t");	// key -

            keyTable.Add("10", "1\ta\t\tA\t\t\0\t\0\t");  // key Q
            keyTable.Add("11", "1\tz\t\tZ\t\t\0\t\0\t");  // key W
            keyTable.Add("12", "1\te\t\tE\t\t\0\t€\t");  // key E
            keyTable.Add("13", "1\tr\t\tR\t\t\0\t\0\t");  // key R
            keyTable.Add("14", "1\tt\t\tT\t\t\0\t\0\t");  // key T
            keyTable.Add("15", "1\ty\t\tY\t\t\0\t\0\t");  // key Y
            keyTable.Add("16", "1\tu\t\tU\t\t\0\t\0\t");  // key U
            keyTable.Add("17", "1\ti\t\tI\t\t\0\t\0\t");  // key I
            keyTable.Add("18", "1\to\t\tO\t\t\0\t\0\t");  // key O
            keyTable.Add("19", "1\tp\t\tP\t\t\0\t\0\t");  // key P
            // Both the circumflex and the diaeresis on this key are marked as dead keys.
            keyTable.Add("1a", "1\t^@\t¨@\t\0\t\0\t");	 // key [
            keyTable.Add("1b", "1\t$\t£\t\0\t¤\t");	// key ]

            keyTable.Add("1e", "1\tq\t\tQ\t\t\0\t\0\t");	// key A
            keyTable.Add("1f", "1\ts\t\tS\t\t\0\t\0\t");	// key S
            keyTable.Add("20", "1\td\t\tD\t\t\0\t\0\t");	// key D
            keyTable.Add("21", "1\tf\t\tF\t\t\0\t\0\t");	// key F
            keyTable.Add("22", "1\tg\t\tG\t\t\0\t\0\t");	// key G
            keyTable.Add("23", "1\th\t\tH\t\t\0\t\0\t");	// key H
            keyTable.Add("24", "1\tj\t\tJ\t\t\0\t\0\t");	// key J
            keyTable.Add("25", "1\tk\t\tK\t\t\0\t\0\t");	// key K
            keyTable.Add("26", "1\tl\t\tL\t\t\0\t\0\t");	// key L
            keyTable.Add("27", "1\tm\t\tM\t\t\0\t\0\t");	// key ;
            keyTable.Add("28", "1\tù\t%\t\0\t\0\t");	// key ' (single quotes)
            // Only the plain field holds a character here. The shifted and alternate positions are
            // "\0".
            keyTable.Add("29", "0\t²\t\0\t\0\t\0\t");	// key ~
            keyTable.Add("2b", "1\t*\tµ\t\0\t\0\t");	// key ' (reverse slash)

            keyTable.Add("2c", "1\tw\t\tW\t\t\0\t\0\t");	// key Z
            keyTable.Add("2d", "1\tx\t\tX\t\t\0\t\0\t");	// key X
            keyTable.Add("2e", "1\tc\t\tC\t\t\0\t\0\t");	// key C
            keyTable.Add("2f", "1\tv\t\tV\t\t\0\t\0\t");	// key V
            keyTable.Add("30", "1\tb\t\tB\t\t\0\t\0\t");	// key B
            keyTable.Add("31", "1\tn\t\tN\t\t\0\t\0\t");	// key N
            keyTable.Add("32", "1\t,\t?\t\0\t\0\t");	// key M
            keyTable.Add("33", "1\t;\t.\t\0\t\0\t");	// key ,
            keyTable.Add("34", "1\t:\t/\t\0\t\0\t");	// key .
            keyTable.Add("35", "1\t!\t§\t\0\t\0\t");	// key /
            keyTable.Add("39", "0\t \t \t \t\0\t");	// key <SPACE>

            keyTable.Add("56", "0\t<\t>\t\0\t\0\t");  // | (pipe)
            keyTable.Add("53", "0\t.\t.\t\0\t\0\t");  // . (numpad)
        }

        /// <summary>
        /// Canadian French keeps the QWERTY letter positions but places accented letters on the
        /// punctuation scan codes 1b, 28, 2b, 35 and 56.
        /// </summary>
        private void KeyTableCanadian(Hashtable keyTable) {
            keyTable.Add("02", "0\t1\t\t!\t\0\t\0\t");	//key 1
            keyTable.Add("03", "0\t2\t\t@\t\0\t\0\t");	//key 2
            keyTable.Add("04", "0\t3\t\t#\t\0\t\0\t");	//key 3
            keyTable.Add("05", "0\t4\t\t$\t\0\t\0\t");	//key 4
            keyTable.Add("06", "0\t5\t\t%\t\0\t\0\t");	//key 5
            keyTable.Add("07", "0\t6\t\t?\t\0\t\0\t");	//key 6
            keyTable.Add("08", "0\t7\t\t&\t\0\t{\t");	//key 7
            keyTable.Add("09", "0\t8\t\t*\t\0\t}\t");	//key 8
            keyTable.Add("0a", "0\t9\t\t(\t\0\t[\t");	//key 9
            keyTable.Add("0b", "0\t0\t\t)\t\0\t]\t");	//key 0
            keyTable.Add("0c", "0\t-\t_\t\0\t\0\t");	//key -
            keyTable.Add("0d", "0\t=\t+\t\0\t¬\t");	//key =
            keyTable.Add("10", "1\tq\t\tQ\t\t\0\t\0\t");	//key Q
            keyTable.Add("11", "1\tw\t\tW\t\t\0\t\0\t");	//key W
            keyTable.Add("12", "1\te\t\tE\t\t\0\t\0\t");	//key E
            keyTable.Add("13", "1\tr\t\tR\t\t\0\t\0\t");	//key R
            keyTable.Add("14", "1\tt\t\tT\t\t\0\t\0\t");	//key T
            keyTable.Add("15", "1\ty\t\tY\t\t\0\t\0\t");	//key Y
            keyTable.Add("16", "1\tu\t\tU\t\t\0\t\0\t");	//key U
            keyTable.Add("17", "1\ti\t\tI\t\t\0\t\0\t");	//key I
            keyTable.Add("18", "1\to\t\tO\t\t\0\t\0\t");	//key O
            keyTable.Add("19", "1\tp\t\tP\t\t\0\t\0\t");	//key P
            // Two dead accents sit on the plain and shifted positions, and a third, the grave
            // accent, sits on the alternate position.
            keyTable.Add("1a", "0\t^@\t¨@\t\0\t`@\t");	//key [
            keyTable.Add("1b", "1\tç\tÇ\t\0\t~@\t");	//key ]

            keyTable.Add("1e", "1\ta\t\tA\t\t\0\t\0\t");	//key A
            keyTable.Add("1f", "1\ts\t\tS\t\t\0\t\0\t");	//key S
            keyTable.Add("20", "1\td\t\tD\t\t\0\t\0\t");	//key D
            keyTable.Add("21", "1\tf\t\tF\t\t\0\t\0\t");	//key F
            keyTable.Add("22", "1\tg\t\tG\t\t\0\t\0\t");	//key G
            keyTable.Add("23", "1\th\t\tH\t\t\0\t\0\t");	//key H
            keyTable.Add("24", "1\tj\t\tJ\t\t\0\t\0\t");	//key J
            keyTable.Add("25", "1\tk\t\tK\t\t\0\t\0\t");	//key K
            keyTable.Add("26", "1\tl\t\tL\t\t\0\t\0\t");	//key L
            keyTable.Add("27", "0\t;\t:\t\0\t°\t");	//key ;
            keyTable.Add("28", "1\tè\tÈ\t\0\t\0\t");	//key ' (single quotes)
            keyTable.Add("29", "0\t/\t\\\t\0\t|\t");	//key ~
            keyTable.Add("2b", "1\tà\tÀ\t\0\t\0\t");	//key ' (reverse slash)
            keyTable.Add("2c", "1\tz\t\tZ\t\t\0\t«\t");	//key Z
            keyTable.Add("2d", "1\tx\t\tX\t\t\0\t»\t");	//key X
            keyTable.Add("2e", "1\tc\t\tC\t\t\0\t\0\t");	//key C
            keyTable.Add("2f", "1\tv\t\tV\t\t\0\t\0\t");	//key V
            keyTable.Add("30", "1\tb\t\tB\t\t\0\t\0\t");	//key B
            keyTable.Add("31", "1\tn\t\tN\t\t\0\t\0\t");	//key N
            keyTable.Add("32", "1\tm\t\tM\t\t\0\t\0\t");	//key M
            keyTable.Add("33", "0\t,\t'\t\0\t<\t");	//key ,
            keyTable.Add("34", "0\t.\t\"\t\0\t>\t");	//key .
            keyTable.Add("35", "1\té\tÉ\t\0\t\0\t");	//key /
            keyTable.Add("39", "0\t \t \t \t\u00A0\t");	//key <SPACE>

            // On this layout scan code 56 produces the letter ù/Ù, so it carries the caps-lock
            // flag "1" instead of the "0" it has in the other tables.
            keyTable.Add("56", "1\tù\tÙ\t\0\t\0\t");  // | (pipe)
            keyTable.Add("53", "0\t.\t.\t\0\t\0\t");  // . (numpad)
        }

        /// <summary>
        /// The Danish entries follow the Spanish field layout, with the alternate character last.
        /// For example, the alternate field gives '$' on key 4, while '¤' is the shifted character.
        /// </summary>
        private void KeyTableDanish(Hashtable keyTable) {
            keyTable.Add("02", "0\t1\t\t!\t\0\t\0\t");	// key 1
            keyTable.Add("03", "0\t2\t\t\"\t\0\t@\t");	// key 2
            keyTable.Add("04", "0\t3\t\t#\t\0\t£\t");	// key 3
            keyTable.Add("05", "0\t4\t\t¤\t\0\t$\t");	// key 4
            keyTable.Add("06", "0\t5\t\t%\t\0\t€\t");	// key 5
            keyTable.Add("07", "0\t6\t\t&\t\0\t\0\t");	// key 6
            keyTable.Add("08", "0\t7\t\t/\t\0\t{\t");	// key 7
            keyTable.Add("09", "0\t8\t\t(\t\0\t[\t");	// key 8
            keyTable.Add("0a", "0\t9\t\t)\t\0\t]\t");	// key 9
            keyTable.Add("0b", "0\t0\t\t=\t\0\t}\t");	// key 0
            keyTable.Add("0c", "0\t+\t?\t\0\t\0\t");	// key +
            keyTable.Add("0d", "0\t´@\t`@\t\0\t|\t");	// key '

            keyTable.Add("10", "1\tq\t\tQ\t\t\0\t\0\t");	// key Q
            keyTable.Add("11", "1\tw\t\tW\t\t\0\t\0\t");	// key W
            keyTable.Add("12", "1\te\t\tE\t\t\0\t€\t");	// key E
            keyTable.Add("13", "1\tr\t\tR\t\t\0\t\0\t");	// key R
            keyTable.Add("14", "1\tt\t\tT\t\t\0\t\0\t");	// key T
            keyTable.Add("15", "1\ty\t\tY\t\t\0\t\0\t");	// key Y
            keyTable.Add("16", "1\tu\t\tU\t\t\0\t\0\t");	// key U
            keyTable.Add("17", "1\ti\t\tI\t\t\0\t\0\t");	// key I
            keyTable.Add("18", "1\to\t\tO\t\t\0\t\0\t");	// key O
            keyTable.Add("19", "1\tp\t\tP\t\t\0\t\0\t");	// key P
            keyTable.Add("1a", "1\tå\tÅ\t\0\t\0\t");	// key [
            // All three characters here are dead accents, on the plain, shifted and alternate
            // positions.
            keyTable.Add("1b", "0\t¨@\t^@\t\0\t~@\t");	// key ]

            keyTable.Add("1e", "1\ta\t\tA\t\t\0\t\0\t");	// key A
            keyTable.Add("1f", "1\ts\t\tS\t\t\0\t\0\t");	// key S
            keyTable.Add("20", "1\td\t\tD\t\t\0\t\0\t");	// key D
            keyTable.Add("21", "1\tf\t\tF\t\t\0\t\0\t");	// key F
            keyTable.Add("22", "1\tg\t\tG\t\t\0\t\0\t");	// key G
            keyTable.Add("23", "1\th\t\tH\t\t\0\t\0\t");	// key H
            keyTable.Add("24", "1\tj\t\tJ\t\t\0\t\0\t");	// key J
            keyTable.Add("25", "1\tk\t\tK\t\t\0\t\0\t");	// key K
            keyTable.Add("26", "1\tl\t\tL\t\t\0\t\0\t");	// key L
            keyTable.Add("27", "1\tæ\tÆ\t\0\t\0\t");	// key ;
            keyTable.Add("28", "1\tø\tØ\t\0\t\0\t");	// key ' (single quotes)
            keyTable.Add("29", "0\t½\t§\t\0\t\0\t");	// key ~
            keyTable.Add("2b", "0\t'\t*\t\0\t\0\t");	// key ' (reverse slash)

            keyTable.Add("2c", "1\tz\t\tZ\t\t\0\t\0\t");	// key Z
            keyTable.Add("2d", "1\tx\t\tX\t\t\0\t\0\t");	// key X
            keyTable.Add("2e", "1\tc\t\tC\t\t\0\t\0\t");	// key C
            keyTable.Add("2f", "1\tv\t\tV\t\t\0\t\0\t");	// key V
            keyTable.Add("30", "1\tb\t\tB\t\t\0\t\0\t");	// key B
            keyTable.Add("31", "1\tn\t\tN\t\t\0\t\0\t");	// key N
            keyTable.Add("32", "1\tm\t\tM\t\t\0\tµ\t");	// key M
            keyTable.Add("33", "0\t,\t;\t\0\t\0\t");	// key ,
            keyTable.Add("34", "0\t.\t:\t\0\t\0\t");	// key .
            keyTable.Add("35", "0\t-\t_\t\0\t\0\t");	// key /
            keyTable.Add("39", "0\t \t \t \t\0\t");	// key <SPACE>

            keyTable.Add("56", "0\t<\t>\t\0\t\\\t");  // | (pipe)
            // Both fields give ',' so that the numpad decimal key enters the decimal comma on this
            // layout.
            keyTable.Add("53", "0\t,\t,\t\0\t\0\t");  // . (numpad)
        }

        /// <summary>
        /// The Portuguese layout follows the Danish field layout. Its dead keys sit on scan codes
        /// 1a, 1b and 2b.
        /// </summary>
        private void KeyTablePortuguese(Hashtable keyTable) {
            keyTable.Add("02", "0\t1\t\t!\t\0\t\0\t");	// key 1
            keyTable.Add("03", "0\t2\t\t\"\t\0\t@\t");	// key 2
            keyTable.Add("04", "0\t3\t\t#\t\0\t£\t");	// key 3
            keyTable.Add("05", "0\t4\t\t$\t\0\t§\t");	// key 4
            keyTable.Add("06", "0\t5\t\t%\t\0\t€\t");	// key 5
            keyTable.Add("07", "0\t6\t\t&\t\0\t\0\t");	// key 6
            keyTable.Add("08", "0\t7\t\t/\t\0\t{\t");	// key 7
            keyTable.Add("09", "0\t8\t\t(\t\0\t[\t");	// key 8
            keyTable.Add("0a", "0\t9\t\t)\t\0\t]\t");	// key 9
            keyTable.Add("0b", "0\t0\t\t=\t\0\t}\t");	// key 0
            keyTable.Add("0c", "0\t'\t?\t\0\t\0\t");	// key -
            keyTable.Add("0d", "0\t«\t»\t\0\t\0\t");	// key =

            keyTable.Add("10", "1\tq\t\tQ\t\t\0\t\0\t");	// key Q
            keyTable.Add("11", "1\tw\t\tW\t\t\0\t\0\t");	// key W
            keyTable.Add("12", "1\te\t\tE\t\t\0\t€\t");	// key E
            keyTable.Add("13", "1\tr\t\tR\t\t\0\t\0\t");	// key R
            keyTable.Add("14", "1\tt\t\tT\t\t\0\t\0\t");	// key T
            keyTable.Add("15", "1\ty\t\tY\t\t\0\t\0\t");	// key Y
            keyTable.Add("16", "1\tu\t\tU\t\t\0\t\0\t");	// key U
            keyTable.Add("17", "1\ti\t\tI\t\t\0\t\0\t");	// key I
            keyTable.Add("18", "1\to\t\tO\t\t\0\t\0\t");	// key O
            keyTable.Add("19", "1\tp\t\tP\t\t\0\t\0\t");	// key P
            keyTable.Add("1a", "0\t+\t*\t\0\t¨@\t");	// key [
            keyTable.Add("1b", "0\t´@\t`@\t\0\t]\t");	// key ]

            keyTable.Add("1e", "1\ta\t\tA\t\t\0\t\0\t");	// key A
            keyTable.Add("1f", "1\ts\t\tS\t\t\0\t\0\t");	// key S
            keyTable.Add("20", "1\td\t\tD\t\t\0\t\0\t");	// key D
            keyTable.Add("21", "1\tf\t\tF\t\t\0\t\0\t");	// key F
            keyTable.Add("22", "1\tg\t\tG\t\t\0\t\0\t");	// key G
            keyTable.Add("23", "1\th\t\tH\t\t\0\t\0\t");	// key H
            keyTable.Add("24", "1\tj\t\tJ\t\t\0\t\0\t");	// key J
            keyTable.Add("25", "1\tk\t\tK\t\t\0\t\0\t");	// key K
            keyTable.Add("26", "1\tl\t\tL\t\t\0\t\0\t");	// key L
            keyTable.Add("27", "1\tç\tÇ\t\0\t\0\t");	// key ;
            keyTable.Add("28", "0\tº\tª\t\0\t\0\t");	// key ' (single quotes)
            keyTable.Add("29", "0\t\\\t|\t\0\t\0\t");	// key ~
            // Tilde and circumflex are both dead keys here. The key carries the flag "0", so caps
            // lock does not affect it.
            keyTable.Add("2b", "0\t~@\t^@\t\0\t\0\t");	// key ' (reverse slash)

            keyTable.Add("2c", "1\tz\t\tZ\t\t\0\t\0\t");	// key Z
            keyTable.Add("2d", "1\tx\t\tX\t\t\0\t\0\t");	// key X
            keyTable.Add("2e", "1\tc\t\tC\t\t\0\t\0\t");	// key C
            keyTable.Add("2f", "1\tv\t\tV\t\t\0\t\0\t");	// key V
            keyTable.Add("30", "1\tb\t\tB\t\t\0\t\0\t");	// key B
            keyTable.Add("31", "1\tn\t\tN\t\t\0\t\0\t");	// key N
            keyTable.Add("32", "1\tm\t\tM\t\t\0\t\0\t");	// key M
            keyTable.Add("33", "0\t,\t;\t\0\t\0\t");	// key ,
            keyTable.Add("34", "0\t.\t:\t\0\t\0\t");	// key .
            keyTable.Add("35", "0\t-\t_\t\0\t\0\t");	// key /
            keyTable.Add("39", "0\t \t \t \t\0\t");	// key <SPACE>

            keyTable.Add("56", "0\t<\t>\t\0\t\0\t");  // | (pipe)
            keyTable.Add("53", "0\t.\t.\t\0\t\0\t");  // . (numpad)
        }

    }
}

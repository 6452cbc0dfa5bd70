/*
 * Fills a caller-supplied Hashtable with six keyboard layouts for the partial CppKeyboardPanel
 * class, one private method per layout: Swedish, Czech, Romanian, Russian, Slovak and Slovenian.
 * Each method only adds entries, each keyed by a two-character lowercase hexadecimal string and
 * holding one tab-separated string per key. The methods keep no state and return nothing, so
 * whatever reads the table gives the fields their meaning. The leading field is "1" where a key's
 * shifted entry is the capital of its base letter, "9" on Czech keys whose capital sits in the
 * last field, and "0" otherwise. Hashtable.Add throws ArgumentException on a key already present,
 * and every layout adds "02", so two layouts can never be loaded into one table.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
    using System.Collections;
    using System.Windows.Forms;

    /// <summary>
    /// Summary description for KeyboardPanel.
    /// </summary>
    public partial class CppKeyboardPanel : CppCompositeControl, IModalControl
    {
        /// <summary>
        /// Key table for swedish keyboard
        /// </summary>
        /// <param name="keyTable">KeyTable</param>
        private void KeyTableSwedish(Hashtable keyTable)
        {
            // First column: number of keymaps; 0: default, 1: shift
            // If the corresponding keymap consists of several letters the first
            // is used and '!' is appended. The rest must have a capability
            // and does not show a keymap description

            // First number is the number of keymaps present
            // Second keymap (lowercase) is not shown if it is empty/not defined
            // Fourth keymap (uppercase) is not shown in the key menu

            keyTable.Add("02", "0\t1\t\t!\t\0\t\0\t");
            // Split on tabs, "03" gives seven fields: "0", "2", "", the double quote, "\0", "@"
            // and "". Digit-row entries therefore keep an empty field between the base character
            // and its shifted one. "\0" is a one-character string holding U+0000, not an empty
            // string, and the final empty field comes from the trailing tab.
            keyTable.Add("03", "0\t2\t\t\"\t\0\t@\t");
            keyTable.Add("04", "0\t3\t\t#\t\0\t£\t");
            keyTable.Add("05", "0\t4\t\t¤\t\0\t$\t");
            // Counted from the end, every Swedish row except the space row "39" ends with "\0",
            // then one extra character or "\0", then an empty field. Here the extra character is
            // the euro sign, as on "12" below.
            keyTable.Add("06", "0\t5\t\t%\t\0\t€\t");
            keyTable.Add("07", "0\t6\t\t&\t\0\t\0\t");
            keyTable.Add("08", "0\t7\t\t/\t\0\t{\t");
            keyTable.Add("09", "0\t8\t\t(\t\0\t[\t");
            keyTable.Add("0a", "0\t9\t\t)\t\0\t]\t");
            keyTable.Add("0b", "0\t0\t\t=\t\0\t}\t");
            // "0c" has no empty field after the base character. It splits into six fields, "0",
            // "+", "?", "\0", a backslash and "", so the shifted character sits one position
            // earlier than on the digit keys above.
            keyTable.Add("0c", "0\t+\t?\t\0\t\\\t");
            // Both the base and shifted entries of "0d" are a character followed by '@'. "1b"
            // below puts the same suffix on all three of its characters, and the suffix is stored
            // as part of the entry text.
            keyTable.Add("0d", "0\t´@\t`@\t\0\t\0\t");

            // Latin letter rows split into eight fields: "10" gives "1", "q", "", "Q", "", "\0",
            // "\0", "". Empty fields sit on both sides of the capital.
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
            // "1a" uses a shorter six-field shape for a letter key: "1", "å", "Å", "\0", "\0", "".
            // With no empty fields around the capital, letter rows marked "1" come in two shapes
            // within one table.
            keyTable.Add("1a", "1\tå\tÅ\t\0\t\0\t");
            // "1b" is marked "0" because its shifted entry is not the capital of its base entry.
            keyTable.Add("1b", "0\t¨@\t^@\t\0\t~@\t");

            // No "1c" or "1d" entry is added, so the Hashtable indexer returns null for those keys
            // rather than throwing. The same holds for "2a" and for "36" to "38".
            keyTable.Add("1e", "1\ta\t\tA\t\t\0\t\0\t");
            keyTable.Add("1f", "1\ts\t\tS\t\t\0\t\0\t");
            keyTable.Add("20", "1\td\t\tD\t\t\0\t\0\t");
            keyTable.Add("21", "1\tf\t\tF\t\t\0\t\0\t");
            keyTable.Add("22", "1\tg\t\tG\t\t\0\t\0\t");
            keyTable.Add("23", "1\th\t\tH\t\t\0\t\0\t");
            keyTable.Add("24", "1\tj\t\tJ\t\t\0\t\0\t");
            keyTable.Add("25", "1\tk\t\tK\t\t\0\t\0\t");
            keyTable.Add("26", "1\tl\t\tL\t\t\0\t\0\t");
            keyTable.Add("27", "1\tö\tÖ\t\0\t\0\t");
            keyTable.Add("28", "1\tä\tÄ\t\0\t\0\t");
            keyTable.Add("29", "0\t§\t½\t\0\t\0\t");
            keyTable.Add("2b", "0\t'\t*\t\0\t\0\t");

            keyTable.Add("2c", "1\tz\t\tZ\t\t\0\t\0\t");
            keyTable.Add("2d", "1\tx\t\tX\t\t\0\t\0\t");
            keyTable.Add("2e", "1\tc\t\tC\t\t\0\t\0\t");
            keyTable.Add("2f", "1\tv\t\tV\t\t\0\t\0\t");
            keyTable.Add("30", "1\tb\t\tB\t\t\0\t\0\t");
            keyTable.Add("31", "1\tn\t\tN\t\t\0\t\0\t");
            // Apart from "12", "32" is the only Swedish letter row with a character rather than
            // "\0" in the extra slot.
            keyTable.Add("32", "1\tm\t\tM\t\t\0\tµ\t");
            keyTable.Add("33", "0\t,\t;\t\0\t\0\t");
            keyTable.Add("34", "0\t.\t:\t\0\t\0\t");
            keyTable.Add("35", "0\t-\t_\t\0\t\0\t");

            // The space row is the exception noted above. It splits into "0", three single spaces,
            // "\0" and "", so the third field from the end is a space instead of "\0".
            keyTable.Add("39", "0\t \t \t \t\0\t");

            // Entry order has no effect on Hashtable lookup, so adding "56" and "53" after "39"
            // rather than in key order changes nothing.
            keyTable.Add("56", "0\t<\t>\t\0\t|\t"); // Swedish ISO keyboard, hmm!
            keyTable.Add("53", "0\t,\t,\t\0\t\0\t"); // Num comma is same as normal keyboard comma
        }


        /// <summary>
        /// Key table for Czech keyboard
        /// </summary>
        /// <param name="keyTable">KeyTable</param>
        private void KeyTableCzech(Hashtable keyTable)
        {
            // First column: number of keymaps; 0: default, 1: shift
            // If the corresponding keymap consists of several letters the first
            // is used and '!' is appended. The rest must have a capability
            // and does not show a keymap description

            // First number is the number of keymaps present
            // Second keymap (lowercase) is not shown if it is empty/not defined
            // Fourth keymap (uppercase) is not shown in the key menu

            keyTable.Add("02", "0\t\t+\t1\t\t\0\t\t~\t\0");
            // Czech rows add an empty field right after the leading digit and end without a
            // trailing tab. "03" splits into "9", "", "ě", "2", "", "\0", "", "ˇ@", "Ě". On rows
            // marked "9" the last field is the capital of the base letter, while rows marked "0"
            // or "1" put "\0" there.
            keyTable.Add("03", "9\t\tě\t2\t\t\0\t\tˇ@\tĚ");
            keyTable.Add("04", "9\t\tš\t3\t\t\0\t\t^@\tŠ");
            keyTable.Add("05", "9\t\tč\t4\t\t\0\t\t˘@\tČ");
            keyTable.Add("06", "9\t\tř\t5\t\t\0\t\t°@\tŘ");
            keyTable.Add("07", "9\t\tž\t6\t\t\0\t\t˛@\tŽ");
            keyTable.Add("08", "9\t\tý\t7\t\t\0\t\t`@\tÝ");
            keyTable.Add("09", "9\t\tá\t8\t\t\0\t\t˙@\tÁ");
            keyTable.Add("0a", "9\t\tí\t9\t\t\0\t\t´@\tÍ");
            keyTable.Add("0b", "9\t\té\t0\t\t\0\t\t˝@\tÉ");
            // "0c" drops the empty field after the base character and splits into eight fields:
            // "0", "", "=", "%", "\0", "", "¨@", "\0".
            keyTable.Add("0c", "0\t\t=\t%\t\0\t\t¨@\t\0");
            keyTable.Add("0d", "0\t\t´@\tˇ@\t\0\t\t¸@\t\0");

            // Letter rows split into ten fields: "1", "", "q", "", "Q", "", "\0", "", a single
            // backslash and "\0". The C# literal "\\" is one character.
            keyTable.Add("10", "1\t\tq\t\tQ\t\t\0\t\t\\\t\0");
            keyTable.Add("11", "1\t\tw\t\tW\t\t\0\t\t|\t\0");
            keyTable.Add("12", "1\t\te\t\tE\t\t\0\t\t€\t\0");
            keyTable.Add("13", "1\t\tr\t\tR\t\t\0\t\t\0\t\0");
            keyTable.Add("14", "1\t\tt\t\tT\t\t\0\t\t\0\t\0");
            keyTable.Add("15", "1\t\tz\t\tZ\t\t\0\t\t\0\t\0");
            keyTable.Add("16", "1\t\tu\t\tU\t\t\0\t\t\0\t\0");
            keyTable.Add("17", "1\t\ti\t\tI\t\t\0\t\t\0\t\0");
            keyTable.Add("18", "1\t\to\t\tO\t\t\0\t\t\0\t\0");
            keyTable.Add("19", "1\t\tp\t\tP\t\t\0\t\t\0\t\0");
            // "1a" is marked "9" although its shifted entry is "/", because the capital Ú is held
            // in the last field. It uses the eight-field shape "9", "", "ú", "/", "\0", "", "÷",
            // "Ú".
            keyTable.Add("1a", "9\t\tú\t/\t\0\t\t÷\tÚ");
            keyTable.Add("1b", "0\t\t)\t(\t\0\t\t×\t\0");

            keyTable.Add("1e", "1\t\ta\t\tA\t\t\0\t\t\0\t\0");
            keyTable.Add("1f", "1\t\ts\t\tS\t\t\0\t\tđ\t\0");
            keyTable.Add("20", "1\t\td\t\tD\t\t\0\t\tĐ\t\0");
            keyTable.Add("21", "1\t\tf\t\tF\t\t\0\t\t[\t\0");
            keyTable.Add("22", "1\t\tg\t\tG\t\t\0\t\t]\t\0");
            keyTable.Add("23", "1\t\th\t\tH\t\t\0\t\t\0\t\0");
            keyTable.Add("24", "1\t\tj\t\tJ\t\t\0\t\t\0\t\0");
            keyTable.Add("25", "1\t\tk\t\tK\t\t\0\t\tł\t\0");
            keyTable.Add("26", "1\t\tl\t\tL\t\t\0\t\tŁ\t\0");
            keyTable.Add("27", "9\t\tů\t\"\t\0\t\t$\tŮ");
            keyTable.Add("28", "0\t\t§\t!\t\0\t\tß\t\0");
            // "29" puts the '@' suffix on its shifted entry and keeps "\0" in the extra slot.
            keyTable.Add("29", "0\t\t;\t°@\t\0\t\t\0\t\0");
            keyTable.Add("2b", "0\t\t¨@\t'\t\0\t\t¤\t\0");

            keyTable.Add("2c", "1\t\ty\t\tY\t\t\0\t\t\0\t\0");
            keyTable.Add("2d", "1\t\tx\t\tX\t\t\0\t\t#\t\0");
            keyTable.Add("2e", "1\t\tc\t\tC\t\t\0\t\t&\t\0");
            keyTable.Add("2f", "1\t\tv\t\tV\t\t\0\t\t@\t\0");
            keyTable.Add("30", "1\t\tb\t\tB\t\t\0\t\t{\t\0");
            keyTable.Add("31", "1\t\tn\t\tN\t\t\0\t\t}\t\0");
            keyTable.Add("32", "1\t\tm\t\tM\t\t\0\t\t\0\t\0");
            keyTable.Add("33", "0\t\t,\t?\t\0\t\t<\t\0");
            keyTable.Add("34", "0\t\t.\t:\t\0\t\t>\t\0");
            keyTable.Add("35", "0\t\t-\t_\t\0\t\t*\t\0");

            // The space row splits into "0", "", three single spaces, "", "\0" and "\0".
            keyTable.Add("39", "0\t\t \t \t \t\t\0\t\0");

            keyTable.Add("56", "0\t\t\\\t|\t\0\t\t\0\t\0"); // CZ ISO keyboard, hmm!
            keyTable.Add("53", "0\t\t,\t,\t\0\t\t\0\t\0"); // Num comma is same as normal keyboard comma
        }


        /// <summary>
        /// Key table for Romanian keyboard
        /// </summary>
        /// <param name="keyTable">KeyTable</param>
        private void KeyTableRomanian(Hashtable keyTable)
        {
            // First column: number of keymaps; 0: default, 1: shift
            // If the corresponding keymap consists of several letters the first
            // is used and '!' is appended. The rest must have a capability
            // and does not show a keymap description

            // First number is the number of keymaps present
            // Second keymap (lowercase) is not shown if it is empty/not defined
            // Fourth keymap (uppercase) is not shown in the key menu

            keyTable.Add("02", "0\t1\t\t!\t\0\t\t~\t\t");
            // Romanian rows put an empty field between "\0" and the extra character and end with
            // two tabs. "03" splits into nine fields: "0", "2", "", the double quote, "\0", "",
            // "ˇ", "", "". The extra characters here carry no '@' suffix.
            keyTable.Add("03", "0\t2\t\t\"\t\0\t\tˇ\t\t");
            keyTable.Add("04", "0\t3\t\t#\t\0\t\t^\t\t");
            keyTable.Add("05", "0\t4\t\t¤\t\0\t\t˘\t\t");
            keyTable.Add("06", "0\t5\t\t%\t\0\t\t°\t\t");
            keyTable.Add("07", "0\t6\t\t&\t\0\t\t˛\t\t");
            keyTable.Add("08", "0\t7\t\t/\t\0\t\t`\t\t");
            keyTable.Add("09", "0\t8\t\t(\t\0\t\t·\t\t");
            keyTable.Add("0a", "0\t9\t\t)\t\0\t\t´\t\t");
            keyTable.Add("0b", "0\t0\t\t=\t\0\t\t˝\t\t");
            // "0c" and "0d" lack the empty field after the base character and split into eight
            // fields, for example "0", "+", "?", "\0", "", "¨", "", "".
            keyTable.Add("0c", "0\t+\t?\t\0\t\t¨\t\t");
            keyTable.Add("0d", "0\t'\t*\t\0\t\t¸\t\t");

            // Letter rows split into ten fields: "1", "q", "", "Q", "", "\0", "", a backslash, "",
            // "".
            keyTable.Add("10", "1\tq\t\tQ\t\t\0\t\t\\\t\t");
            keyTable.Add("11", "1\tw\t\tW\t\t\0\t\t|\t\t");
            keyTable.Add("12", "1\te\t\tE\t\t\0\t\t\0\t\t");
            keyTable.Add("13", "1\tr\t\tR\t\t\0\t\t\0\t\t");
            keyTable.Add("14", "1\tt\t\tT\t\t\0\t\t\0\t\t");
            keyTable.Add("15", "1\tz\t\tZ\t\t\0\t\t\0\t\t");
            keyTable.Add("16", "1\tu\t\tU\t\t\0\t\t\0\t\t");
            keyTable.Add("17", "1\ti\t\tI\t\t\0\t\t\0\t\t");
            keyTable.Add("18", "1\to\t\tO\t\t\0\t\t\0\t\t");
            keyTable.Add("19", "1\tp\t\tP\t\t\0\t\t\0\t\t");
            // ă and î use the eight-field shape without empty fields around the capital: "1", "ă",
            // "Ă", "\0", "", "÷", "", "".
            keyTable.Add("1a", "1\tă\tĂ\t\0\t\t÷\t\t");
            keyTable.Add("1b", "1\tî\tÎ\t\0\t\t×\t\t");

            keyTable.Add("1e", "1\ta\t\tA\t\t\0\t\t\0\t\t");
            keyTable.Add("1f", "1\ts\t\tS\t\t\0\t\tđ\t\t");
            keyTable.Add("20", "1\td\t\tD\t\t\0\t\tĐ\t\t");
            keyTable.Add("21", "1\tf\t\tF\t\t\0\t\t\0\t\t");
            keyTable.Add("22", "1\tg\t\tG\t\t\0\t\t\0\t\t");
            keyTable.Add("23", "1\th\t\tH\t\t\0\t\t\0\t\t");
            keyTable.Add("24", "1\tj\t\tJ\t\t\0\t\t\0\t\t");
            keyTable.Add("25", "1\tk\t\tK\t\t\0\t\tł\t\t");
            keyTable.Add("26", "1\tl\t\tL\t\t\0\t\tŁ\t\t");
            keyTable.Add("27", "1\tş\tŞ\t\0\t\t$\t\t");
            keyTable.Add("28", "1\tţ\tŢ\t\0\t\tß\t\t");
            // "29" is marked "0" because its shifted "[" is not a capital of "]", while "2b" right
            // after it is a letter key again.
            keyTable.Add("29", "0\t]\t[\t\0\t\t\0\t\t");
            keyTable.Add("2b", "1\tâ\tÂ\t\0\t\t\0\t\t");

            keyTable.Add("2c", "1\ty\t\tY\t\t\0\t\t\0\t\t");
            keyTable.Add("2d", "1\tx\t\tX\t\t\0\t\t\0\t\t");
            keyTable.Add("2e", "1\tc\t\tC\t\t\0\t\t\0\t\t");
            keyTable.Add("2f", "1\tv\t\tV\t\t\0\t\t@\t\t");
            keyTable.Add("30", "1\tb\t\tB\t\t\0\t\t{\t\t");
            keyTable.Add("31", "1\tn\t\tN\t\t\0\t\t}\t\t");
            keyTable.Add("32", "1\tm\t\tM\t\t\0\t\t§\t\t");
            keyTable.Add("33", "0\t,\t;\t\0\t\t<\t\t");
            keyTable.Add("34", "0\t.\t:\t\0\t\t>\t\t");
            keyTable.Add("35", "0\t-\t_\t\0\t\t\0\t\t");

            // The space row splits into "0", three spaces, "", "\0", "", "".
            keyTable.Add("39", "0\t \t \t \t\t\0\t\t");

            keyTable.Add("56", "0\t<\t>\t\0\t\t\0\t\t"); // RO ISO keyboard, hmm!
            keyTable.Add("53", "0\t,\t,\t\0\t\t\0\t\t"); // Num comma is same as normal keyboard comma
        }


        /// <summary>
        /// Key table for Russian keyboard
        /// </summary>
        /// <param name="keyTable">KeyTable</param>
        private void KeyTableRussian(Hashtable keyTable)
        {
            // Russian rows have no extra-character field. "02" splits into "0", "1", "", "!",
            // "\0", "", ending with "\0" and the empty field left by the trailing tab.
            keyTable.Add("02", "0\t1\t\t!\t\0\t");
            keyTable.Add("03", "0\t2\t\t\"\t\0\t");
            keyTable.Add("04", "0\t3\t\t№\t\0\t");
            keyTable.Add("05", "0\t4\t\t;\t\0\t");
            keyTable.Add("06", "0\t5\t\t%\t\0\t");
            keyTable.Add("07", "0\t6\t\t:\t\0\t");
            keyTable.Add("08", "0\t7\t\t?\t\0\t");
            keyTable.Add("09", "0\t8\t\t*\t\0\t");
            keyTable.Add("0a", "0\t9\t\t(\t\0\t");
            keyTable.Add("0b", "0\t0\t\t)\t\0\t");
            keyTable.Add("0c", "0\t-\t_\t\0\t");
            keyTable.Add("0d", "0\t=\t+\t\0\t");
            // Cyrillic letter rows use a five-field shape with no empty field between letter and
            // capital: "10" gives "1", "й", "Й", "\0", "".
            keyTable.Add("10", "1\tй\tЙ\t\0\t");
            keyTable.Add("11", "1\tц\tЦ\t\0\t");
            keyTable.Add("12", "1\tу\tУ\t\0\t");
            keyTable.Add("13", "1\tк\tК\t\0\t");
            keyTable.Add("14", "1\tе\tЕ\t\0\t");
            keyTable.Add("15", "1\tн\tН\t\0\t");
            keyTable.Add("16", "1\tг\tГ\t\0\t");
            keyTable.Add("17", "1\tш\tШ\t\0\t");
            keyTable.Add("18", "1\tщ\tЩ\t\0\t");
            keyTable.Add("19", "1\tз\tЗ\t\0\t");
            keyTable.Add("1a", "1\tх\tХ\t\0\t");
            keyTable.Add("1b", "1\tъ\tЪ\t\0\t");
            keyTable.Add("1e", "1\tф\tФ\t\0\t");
            keyTable.Add("1f", "1\tы\tЫ\t\0\t");
            keyTable.Add("20", "1\tв\tВ\t\0\t");
            keyTable.Add("21", "1\tа\tА\t\0\t");
            keyTable.Add("22", "1\tп\tП\t\0\t");
            keyTable.Add("23", "1\tр\tР\t\0\t");
            keyTable.Add("24", "1\tо\tО\t\0\t");
            keyTable.Add("25", "1\tл\tЛ\t\0\t");
            keyTable.Add("26", "1\tд\tД\t\0\t");
            keyTable.Add("27", "1\tж\tЖ\t\0\t");
            keyTable.Add("28", "1\tэ\tЭ\t\0\t");
            // "29" is marked "1" here, since ё shifts to Ё, while the other five tables mark "29"
            // with "0".
            keyTable.Add("29", "1\tё\tЁ\t\0\t");
            // "2b" and "56" hold the same pair: a single backslash unshifted and "/" shifted.
            keyTable.Add("2b", "0\t\\\t/\t\0\t");
            keyTable.Add("2c", "1\tя\tЯ\t\0\t");
            keyTable.Add("2d", "1\tч\tЧ\t\0\t");
            keyTable.Add("2e", "1\tс\tС\t\0\t");
            keyTable.Add("2f", "1\tм\tМ\t\0\t");
            keyTable.Add("30", "1\tи\tИ\t\0\t");
            keyTable.Add("31", "1\tт\tТ\t\0\t");
            keyTable.Add("32", "1\tь\tЬ\t\0\t");
            keyTable.Add("33", "1\tб\tБ\t\0\t");
            keyTable.Add("34", "1\tю\tЮ\t\0\t");
            // "35" gives "." unshifted and "," shifted, while "53" below stores "," for both.
            keyTable.Add("35", "0\t.\t,\t\0\t");
            // The space row has no "\0" field at all: "0", three spaces, "".
            keyTable.Add("39", "0\t \t \t \t");
            keyTable.Add("56", "0\t\\\t/\t\0\t"); // RU ISO keyboard, hmm!
            keyTable.Add("53", "0\t,\t,\t\0\t"); // Num comma is same as normal keyboard comma
        }


        /// <summary>
        /// Key table for Slovakian keyboard
        /// </summary>
        /// <param name="keyTable">KeyTable</param>
        private void KeyTableSlovak(Hashtable keyTable)
        {
            // Slovak number-row entries put the unshifted symbol or letter first and the digit
            // second, followed by the empty field. "02" splits into "0", "+", "1", "", "\0", "~",
            // "". Every row in this table ends with the extra character or "\0" and then an empty
            // field.
            keyTable.Add("02", "0\t+\t1\t\t\0\t~\t");
            // Accented letters on the number row, such as ľ, are marked "0" and store no capital,
            // unlike the "9" rows of the Czech table.
            keyTable.Add("03", "0\tľ\t2\t\t\0\tˇ@\t");
            keyTable.Add("04", "0\tš\t3\t\t\0\t^@\t");
            keyTable.Add("05", "0\tč\t4\t\t\0\t˘@\t");
            keyTable.Add("06", "0\tť\t5\t\t\0\t°@\t");
            keyTable.Add("07", "0\tž\t6\t\t\0\t˛@\t");
            keyTable.Add("08", "0\tý\t7\t\t\0\t`\t");
            keyTable.Add("09", "0\tá\t8\t\t\0\t˙@\t");
            keyTable.Add("0a", "0\tí\t9\t\t\0\t´@\t");
            keyTable.Add("0b", "0\té\t0\t\t\0\t˝@\t");
            keyTable.Add("0c", "0\t=\t%\t\0\t¨@\t");
            keyTable.Add("0d", "0\t´@\tˇ@\t\0\t¸@\t");
            // Letter rows split into eight fields: "1", "q", "", "Q", "", "\0", a backslash, "".
            keyTable.Add("10", "1\tq\t\tQ\t\t\0\t\\\t");
            keyTable.Add("11", "1\tw\t\tW\t\t\0\t|\t");
            keyTable.Add("12", "1\te\t\tE\t\t\0\t€\t");
            keyTable.Add("13", "1\tr\t\tR\t\t\0\t\0\t");
            keyTable.Add("14", "1\tt\t\tT\t\t\0\t\0\t");
            keyTable.Add("15", "1\tz\t\tZ\t\t\0\t\0\t");
            keyTable.Add("16", "1\tu\t\tU\t\t\0\t\0\t");
            keyTable.Add("17", "1\ti\t\tI\t\t\0\t\0\t");
            keyTable.Add("18", "1\to\t\tO\t\t\0\t\0\t");
            keyTable.Add("19", "1\tp\t\tP\t\t\0\t'\t");
            // "1a" and "1b" are marked "0" because their shifted entries "/" and "(" are not
            // capitals.
            keyTable.Add("1a", "0\tú\t/\t\0\t÷\t");
            keyTable.Add("1b", "0\tä\t(\t\0\t×\t");
            keyTable.Add("1e", "1\ta\t\tA\t\t\0\t\0\t");
            keyTable.Add("1f", "1\ts\t\tS\t\t\0\tđ\t");
            keyTable.Add("20", "1\td\t\tD\t\t\0\tĐ\t");
            keyTable.Add("21", "1\tf\t\tF\t\t\0\t[\t");
            keyTable.Add("22", "1\tg\t\tG\t\t\0\t]\t");
            keyTable.Add("23", "1\th\t\tH\t\t\0\t\0\t");
            keyTable.Add("24", "1\tj\t\tJ\t\t\0\t\0\t");
            keyTable.Add("25", "1\tk\t\tK\t\t\0\tł\t");
            keyTable.Add("26", "1\tl\t\tL\t\t\0\tŁ\t");
            keyTable.Add("27", "0\tô\t\"\t\0\t$\t");
            keyTable.Add("28", "0\t§\t!\t\0\tß\t");
            keyTable.Add("29", "0\t;\t°@\t\0\t\0\t");
            keyTable.Add("2b", "0\tň\t)\t\0\t¤\t");
            keyTable.Add("2c", "1\ty\t\tY\t\t\0\t>\t");
            keyTable.Add("2d", "1\tx\t\tX\t\t\0\t#\t");
            keyTable.Add("2e", "1\tc\t\tC\t\t\0\t&\t");
            keyTable.Add("2f", "1\tv\t\tV\t\t\0\t@\t");
            keyTable.Add("30", "1\tb\t\tB\t\t\0\t{\t");
            keyTable.Add("31", "1\tn\t\tN\t\t\0\t}\t");
            keyTable.Add("32", "1\tm\t\tM\t\t\0\t\0\t");
            keyTable.Add("33", "0\t,\t?\t\0\t<\t");
            keyTable.Add("34", "0\t.\t:\t\0\t>\t");
            keyTable.Add("35", "0\t-\t_\t\0\t*\t");
            keyTable.Add("39", "0\t \t \t \t\0\t");
            // "56" maps "&" and "*", with "<" in the extra slot, which "2c" above fills with ">".
            keyTable.Add("56", "0\t&\t*\t\0\t<\t"); // Slovak ISO keyboard
            keyTable.Add("53", "0\t,\t,\t\0\t\0\t"); // Num comma is same as normal keyboard comma
        }


        /// <summary>
        /// Key table for Slovenian keyboard
        /// </summary>
        /// <param name="keyTable">KeyTable</param>
        private void KeyTableSlovenian(Hashtable keyTable)
        {
            // The field shapes match the Slovak table, but the number row keeps the digit first,
            // then the empty field, then the symbol. "02" splits into "0", "1", "", "!", "\0",
            // "~", "".
            keyTable.Add("02", "0\t1\t\t!\t\0\t~\t");
            keyTable.Add("03", "0\t2\t\t\"\t\0\tˇ@\t");
            keyTable.Add("04", "0\t3\t\t#\t\0\t^@\t");
            keyTable.Add("05", "0\t4\t\t$\t\0\t˘@\t");
            keyTable.Add("06", "0\t5\t\t%\t\0\t°@\t");
            keyTable.Add("07", "0\t6\t\t&\t\0\t˛@\t");
            keyTable.Add("08", "0\t7\t\t/\t\0\t`\t");
            keyTable.Add("09", "0\t8\t\t(\t\0\t˙@\t");
            keyTable.Add("0a", "0\t9\t\t)\t\0\t´@\t");
            keyTable.Add("0b", "0\t0\t\t=\t\0\t˝@\t");
            keyTable.Add("0c", "0\t'\t?\t\0\t¨@\t");
            keyTable.Add("0d", "0\t+\t*\t\0\t¸@\t");
            keyTable.Add("10", "1\tq\t\tQ\t\t\0\t\\\t");
            keyTable.Add("11", "1\tw\t\tW\t\t\0\t|\t");
            keyTable.Add("12", "1\te\t\tE\t\t\0\t€\t");
            keyTable.Add("13", "1\tr\t\tR\t\t\0\t\0\t");
            keyTable.Add("14", "1\tt\t\tT\t\t\0\t\0\t");
            keyTable.Add("15", "1\tz\t\tZ\t\t\0\t\0\t");
            keyTable.Add("16", "1\tu\t\tU\t\t\0\t\0\t");
            keyTable.Add("17", "1\ti\t\tI\t\t\0\t\0\t");
            keyTable.Add("18", "1\to\t\tO\t\t\0\t\0\t");
            keyTable.Add("19", "1\tp\t\tP\t\t\0\t\0\t");
            // š, đ, č, ć and ž use the six-field letter shape with no empty fields: "1", "š", "Š",
            // "\0", "÷", "".
            keyTable.Add("1a", "1\tš\tŠ\t\0\t÷\t");
            keyTable.Add("1b", "1\tđ\tĐ\t\0\t×\t");
            keyTable.Add("1e", "1\ta\t\tA\t\t\0\t\0\t");
            keyTable.Add("1f", "1\ts\t\tS\t\t\0\t\0\t");
            keyTable.Add("20", "1\td\t\tD\t\t\0\t\0\t");
            keyTable.Add("21", "1\tf\t\tF\t\t\0\t[\t");
            keyTable.Add("22", "1\tg\t\tG\t\t\0\t]\t");
            keyTable.Add("23", "1\th\t\tH\t\t\0\t\0\t");
            keyTable.Add("24", "1\tj\t\tJ\t\t\0\t\0\t");
            keyTable.Add("25", "1\tk\t\tK\t\t\0\tł\t");
            keyTable.Add("26", "1\tl\t\tL\t\t\0\tŁ\t");
            keyTable.Add("27", "1\tč\tČ\t\0\t\0\t");
            keyTable.Add("28", "1\tć\tĆ\t\0\tß\t");
            // "29" puts the '@' suffix on both its base and shifted entries and keeps "\0" in the
            // extra slot.
            keyTable.Add("29", "0\t¸@\t¨@\t\0\t\0\t");
            keyTable.Add("2b", "1\tž\tŽ\t\0\t¤\t");
            keyTable.Add("2c", "1\ty\t\tY\t\t\0\t\0\t");
            keyTable.Add("2d", "1\tx\t\tX\t\t\0\t\0\t");
            keyTable.Add("2e", "1\tc\t\tC\t\t\0\t\0\t");
            keyTable.Add("2f", "1\tv\t\tV\t\t\0\t@\t");
            keyTable.Add("30", "1\tb\t\tB\t\t\0\t{\t");
            keyTable.Add("31", "1\tn\t\tN\t\t\0\t}\t");
            keyTable.Add("32", "1\tm\t\tM\t\t\0\t§\t");
            keyTable.Add("33", "0\t,\t;\t\0\t<\t");
            keyTable.Add("34", "0\t.\t:\t\0\t>\t");
            keyTable.Add("35", "0\t-\t_\t\0\t\0\t");
            // The space row splits into "0", three spaces, "\0", "".
            keyTable.Add("39", "0\t \t \t \t\0\t");
            keyTable.Add("56", "0\t<\t>\t\0\t\0\t"); // Slovenian keyboard hmm!
            keyTable.Add("53", "0\t,\t,\t\0\t\0\t"); // Num comma is same as normal keyboard comma
        }


    }
}

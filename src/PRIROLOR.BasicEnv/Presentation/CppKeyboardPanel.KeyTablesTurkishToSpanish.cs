/*
 * Fills Hashtables with fixed key definitions for five keyboard layouts, plus a two-argument
 * Initialize overload that supplies a default point. Each KeyTable method adds the same 50 keys:
 * lowercase two-digit hex strings from "02" to "0d", "10" to "1b", "1e" to "29", "2b", "2c" to
 * "35", "39", "53" and "56". Each value is one string of tab-separated fields that these methods
 * store without parsing. Because Hashtable.Add throws on an existing key, each method needs a
 * table that holds none of these keys, so two layouts cannot be loaded into the same table.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
	using PRIROLOR.BasicEnv.Presentation;
	using System.Drawing;

	public partial class CppKeyboardPanel : CppCompositeControl, IModalControl
	{
	
/// <summary>
/// Adds the Turkish Q layout. Keys are case-sensitive strings, so a lookup must use the same
/// lowercase form, such as "0a" and not "0A". Rows here do not all have the same field layout: some
/// contain an empty field after the second field and some do not, so a field's position depends on
/// the row.
/// </summary>
private void KeyTableTurkishQ(System.Collections.Hashtable keyTable)
{
// Split on tabs, this row gives eight fields: "0", "1", "", "!", "\0", ">", "\0", and a final
// empty string from the trailing tab.
keyTable.Add("02","0\t1\t\t!\t\0\t>\t\0\t"); 
keyTable.Add("03","0\t2\t\t'\t\0\t£\t\0\t"); 
keyTable.Add("04","0\t3\t\t^@\t\0\t#\t\0\t"); 
keyTable.Add("05","0\t4\t\t+\t\0\t$\t\0\t"); 
keyTable.Add("06","0\t5\t\t%\t\0\t½\t\0\t"); 
keyTable.Add("07","0\t6\t\t&\t\0\t\0\t\0\t"); 
keyTable.Add("08","0\t7\t\t/\t\0\t{\t\0\t"); 
keyTable.Add("09","0\t8\t\t(\t\0\t[\t\0\t"); 
keyTable.Add("0a","0\t9\t\t)\t\0\t]\t\0\t"); 
keyTable.Add("0b","0\t0\t\t=\t\0\t}\t\0\t"); 
// Unlike the digit rows above, this row has no empty third field, so it splits into seven fields:
// "0", "*", "?", "\0", a single backslash (written "\\"), "\0", and a trailing empty field.
keyTable.Add("0c","0\t*\t?\t\0\t\\\t\0\t"); 
keyTable.Add("0d","0\t-\t_\t\0\t|\t\0\t"); 

keyTable.Add("10","1\tq\t\tQ\t\t\0\t@\t\0\t"); 
keyTable.Add("11","1\tw\t\tW\t\t\0\t\0\t\0\t"); 
keyTable.Add("12","1\te\t\tE\t\t\0\t€\t\0\t"); 
keyTable.Add("13","1\tr\t\tR\t\t\0\t\0\t\0\t"); 
keyTable.Add("14","1\tt\t\tT\t\t\0\t\0\t\0\t"); 
keyTable.Add("15","1\ty\t\tY\t\t\0\t\0\t\0\t"); 
keyTable.Add("16","1\tu\t\tU\t\t\0\t\0\t\0\t"); 
// One of two rows in this table whose first field is 5; the other is "1e". Splitting gives "5",
// "ı", "I", "", "\0", "i", "", "İ", "", so it has nine fields where most letter rows here have
// ten.
keyTable.Add("17","5\tı\tI\t\t\0\ti\t\tİ\t"); 
keyTable.Add("18","1\to\t\tO\t\t\0\t\0\t\0\t"); 
keyTable.Add("19","1\tp\t\tP\t\t\0\t\0\t\0\t"); 
// The "@" after "¨" is part of the stored string. The same suffix appears after "^", "~", "´" and
// "`" in other rows and tables, and it is kept exactly as written.
keyTable.Add("1a","1\tğ\tĞ\t\0\t¨@\t\0\t"); 
keyTable.Add("1b","1\tü\tÜ\t\0\t~@\t\0\t"); 

keyTable.Add("1e","5\ta\t\tA\t\t\0\tæ\tÆ\t"); 
keyTable.Add("1f","1\ts\t\tS\t\t\0\tß\t\0\t"); 
keyTable.Add("20","1\td\t\tD\t\t\0\t\0\t\0\t"); 
keyTable.Add("21","1\tf\t\tF\t\t\0\t\0\t\0\t"); 
keyTable.Add("22","1\tg\t\tG\t\t\0\t\0\t\0\t"); 
keyTable.Add("23","1\th\t\tH\t\t\0\t\0\t\0\t"); 
keyTable.Add("24","1\tj\t\tJ\t\t\0\t\0\t\0\t"); 
keyTable.Add("25","1\tk\t\tK\t\t\0\t\0\t\0\t"); 
keyTable.Add("26","1\tl\t\tL\t\t\0\t\0\t\0\t"); 
keyTable.Add("27","1\tş\tŞ\t\0\t´@\t\0\t"); 
keyTable.Add("28","1\ti\t\tİ\t\0\t\0\t\0\t"); 
// The escaped quote stores a single double-quote character as the second field.
keyTable.Add("29","0\t\"\té\t\0\t<\t\0\t"); 
keyTable.Add("2b","0\t,\t;\t\0\t`@\t\0\t"); 

keyTable.Add("2c","1\tz\t\tZ\t\t\0\t\0\t\0\t"); 
keyTable.Add("2d","1\tx\t\tX\t\t\0\t\0\t\0\t"); 
keyTable.Add("2e","1\tc\t\tC\t\t\0\t\0\t\0\t"); 
keyTable.Add("2f","1\tv\t\tV\t\t\0\t\0\t\0\t"); 
keyTable.Add("30","1\tb\t\tB\t\t\0\t\0\t\0\t"); 
keyTable.Add("31","1\tn\t\tN\t\t\0\t\0\t\0\t"); 
keyTable.Add("32","1\tm\t\tM\t\t\0\t\0\t\0\t"); 
keyTable.Add("33","1\tö\tÖ\t\0\t\0\t\0\t"); 
keyTable.Add("34","1\tç\tÇ\t\0\t\0\t\0\t"); 
keyTable.Add("35","0\t.\t:\t\0\t\0\t\0\t"); 

// For key "39" the same single space is stored in the second, third and fourth fields.
keyTable.Add("39","0\t \t \t \t\0\t\0\t"); 

// "56" is added before "53". Hashtable does not keep insertion order, so the order of Add calls
// here has no effect on lookups.
keyTable.Add("56","0\t<\t>\t\0\t|\t\0\t"); 
keyTable.Add("53","0\t,\t,\t\0\t\0\t\0\t"); 
}
	
/// <summary>
/// Adds the Ukrainian layout. These rows end without a trailing tab, so each splits into one field
/// fewer than a Turkish row of the same shape. For example, the "02" row gives seven fields, "0",
/// "1", "", "!", "\0", "\0", "\0".
/// </summary>
private void KeyTableUkranian(System.Collections.Hashtable keyTable)
{
keyTable.Add("02","0\t1\t\t!\t\0\t\0\t\0");
keyTable.Add("03","0\t2\t\t\"\t\0\t\0\t\0");
keyTable.Add("04","0\t3\t\t№\t\0\t\0\t\0");
keyTable.Add("05","0\t4\t\t;\t\0\t\0\t\0");
keyTable.Add("06","0\t5\t\t%\t\0\t\0\t\0");
keyTable.Add("07","0\t6\t\t:\t\0\t\0\t\0");
keyTable.Add("08","0\t7\t\t?\t\0\t\0\t\0");
keyTable.Add("09","0\t8\t\t*\t\0\t\0\t\0");
keyTable.Add("0a","0\t9\t\t(\t\0\t\0\t\0");
keyTable.Add("0b","0\t0\t\t)\t\0\t\0\t\0");
keyTable.Add("0c","0\t-\t_\t\0\t\0\t\0");
keyTable.Add("0d","0\t=\t+\t\0\t\0\t\0");

keyTable.Add("10","1\tй\tЙ\t\0\t\0\t\0");
keyTable.Add("11","1\tц\tЦ\t\0\t\0\t\0");
keyTable.Add("12","1\tу\tУ\t\0\t\0\t\0");
keyTable.Add("13","1\tк\tК\t\0\t\0\t\0");
keyTable.Add("14","1\tе\tЕ\t\0\t\0\t\0");
keyTable.Add("15","1\tн\tН\t\0\t\0\t\0");
// The three literals join into one value, "1\tг\tГ\t\0\tґ\tҐ". That is six fields, like the other
// letter rows, but the last two hold "ґ" and "Ґ" instead of "\0".
keyTable.Add("16","1\tг\tГ\t\0\t" + "ґ\t" + "Ґ");
keyTable.Add("17","1\tш\tШ\t\0\t\0\t\0");
keyTable.Add("18","1\tщ\tЩ\t\0\t\0\t\0");
keyTable.Add("19","1\tз\tЗ\t\0\t\0\t\0");
keyTable.Add("1a","1\tх\tХ\t\0\t\0\t\0");
keyTable.Add("1b","1\tї\tЇ\t\0\t\0\t\0");

keyTable.Add("1e","1\tф\tФ\t\0\t\0\t\0");
keyTable.Add("1f","1\tі\tІ\t\0\t\0\t\0");
keyTable.Add("20","1\tв\tВ\t\0\t\0\t\0");
keyTable.Add("21","1\tа\tА\t\0\t\0\t\0");
keyTable.Add("22","1\tп\tП\t\0\t\0\t\0");
keyTable.Add("23","1\tр\tР\t\0\t\0\t\0");
keyTable.Add("24","1\tо\tО\t\0\t\0\t\0");
keyTable.Add("25","1\tл\tЛ\t\0\t\0\t\0");
keyTable.Add("26","1\tд\tД\t\0\t\0\t\0");
keyTable.Add("27","1\tж\tЖ\t\0\t\0\t\0");
keyTable.Add("28","1\tє\tЄ\t\0\t\0\t\0");
keyTable.Add("29","1\tё\tЁ\t\0\t\0\t\0");
keyTable.Add("2b","0\t\\\t/\t\0\t\0\t\0");

keyTable.Add("2c","1\tя\tЯ\t\0\t\0\t\0");
keyTable.Add("2d","1\tч\tЧ\t\0\t\0\t\0");
keyTable.Add("2e","1\tс\tС\t\0\t\0\t\0");
keyTable.Add("2f","1\tм\tМ\t\0\t\0\t\0");
keyTable.Add("30","1\tи\tИ\t\0\t\0\t\0");
keyTable.Add("31","1\tт\tТ\t\0\t\0\t\0");
keyTable.Add("32","1\tь\tЬ\t\0\t\0\t\0");
keyTable.Add("33","1\tб\tБ\t\0\t\0\t\0");
keyTable.Add("34","1\tю\tЮ\t\0\t\0\t\0");
keyTable.Add("35","0\t.\t,\t\0\t\0\t\0");

keyTable.Add("39","0\t \t \t \t\0\t\0"); 

// Key "56" stores the same "ґ" and "Ґ" pair as the last two fields of the "16" row, in its second
// and third fields.
keyTable.Add("56","1\tґ\tҐ\t\0\t\0\t\0");
keyTable.Add("53","0\t,\t,\t\0\t\0\t\0"); 

}
	
	
/// <summary>
/// Adds the Swiss German layout. Most rows split into seven fields with no empty ones. Rows "1a",
/// "27" and "28" begin with 9, and their last two fields hold the uppercase forms of the second and
/// third fields.
/// </summary>
private void KeyTableSwissGerman(System.Collections.Hashtable keyTable)
{
keyTable.Add("02","0\t1\t+\t\0\t¦\t\0\t\0"); 
keyTable.Add("03","0\t2\t\"\t\0\t@\t\0\t\0"); 
keyTable.Add("04","0\t3\t*\t\0\t#\t\0\t\0"); 
keyTable.Add("05","0\t4\tç\t\0\t°\t\0\t\0"); 
keyTable.Add("06","0\t5\t%\t\0\t§\t\0\t\0"); 
keyTable.Add("07","0\t6\t&\t\0\t¬\t\0\t\0"); 
keyTable.Add("08","0\t7\t/\t\0\t|\t\0\t\0"); 
keyTable.Add("09","0\t8\t(\t\0\t¢\t\0\t\0"); 
keyTable.Add("0a","0\t9\t)\t\0\t\0\t\0\t\0"); 
keyTable.Add("0b","0\t0\t=\t\0\t\0\t\0\t\0"); 
keyTable.Add("0c","0\t'\t?\t\0\t´@\t\0\t\0"); 
// All three non-"\0" characters on this row carry the "@" suffix.
keyTable.Add("0d","0\t^@\t`@\t\0\t~@\t\0\t\0"); 

keyTable.Add("10","1\tq\tQ\t\0\t\0\t\0\t\0"); 
keyTable.Add("11","1\tw\tW\t\0\t\0\t\0\t\0"); 
keyTable.Add("12","1\te\tE\t\0\t€\t\0\t\0"); 
keyTable.Add("13","1\tr\tR\t\0\t\0\t\0\t\0"); 
keyTable.Add("14","1\tt\tT\t\0\t\0\t\0\t\0"); 
keyTable.Add("15","1\tz\tZ\t\0\t\0\t\0\t\0"); 
keyTable.Add("16","1\tu\tU\t\0\t\0\t\0\t\0"); 
keyTable.Add("17","1\ti\tI\t\0\t\0\t\0\t\0"); 
keyTable.Add("18","1\to\tO\t\0\t\0\t\0\t\0"); 
keyTable.Add("19","1\tp\tP\t\0\t\0\t\0\t\0"); 
// Traced: "9", "ü", "è", "\0", "[", "Ü", "È". Here "Ü" and "È" are the uppercase forms of fields
// two and three.
keyTable.Add("1a","9\tü\tè\t\0\t[\tÜ\tÈ"); 
keyTable.Add("1b","0\t¨@\t!\t\0\t]\t\0\t\0"); 

keyTable.Add("1e","1\ta\tA\t\0\t\0\t\0\t\0"); 
keyTable.Add("1f","1\ts\tS\t\0\t\0\t\0\t\0"); 
keyTable.Add("20","1\td\tD\t\0\t\0\t\0\t\0"); 
keyTable.Add("21","1\tf\tF\t\0\t\0\t\0\t\0"); 
keyTable.Add("22","1\tg\tG\t\0\t\0\t\0\t\0"); 
keyTable.Add("23","1\th\tH\t\0\t\0\t\0\t\0"); 
keyTable.Add("24","1\tj\tJ\t\0\t\0\t\0\t\0"); 
keyTable.Add("25","1\tk\tK\t\0\t\0\t\0\t\0"); 
keyTable.Add("26","1\tl\tL\t\0\t\0\t\0\t\0"); 
keyTable.Add("27","9\tö\té\t\0\t\0\tÖ\tÉ"); 
keyTable.Add("28","9\tä\tà\t\0\t{\tÄ\tÀ"); 
keyTable.Add("29","0\t§\t°\t\0\t\0\t\0\t\0"); 
keyTable.Add("2b","0\t$\t£\t\0\t}\t\0\t\0"); 

keyTable.Add("2c","1\ty\tY\t\0\t\0\t\0\t\0"); 
keyTable.Add("2d","1\tx\tX\t\0\t\0\t\0\t\0"); 
keyTable.Add("2e","1\tc\tC\t\0\t\0\t\0\t\0"); 
keyTable.Add("2f","1\tv\tV\t\0\t\0\t\0\t\0"); 
keyTable.Add("30","1\tb\tB\t\0\t\0\t\0\t\0"); 
keyTable.Add("31","1\tn\tN\t\0\t\0\t\0\t\0"); 
keyTable.Add("32","1\tm\tM\t\0\t\0\t\0\t\0"); 
keyTable.Add("33","0\t,\t;\t\0\t\0\t\0\t\0"); 
keyTable.Add("34","0\t.\t:\t\0\t\0\t\0\t\0"); 
keyTable.Add("35","0\t-\t_\t\0\t\0\t\0\t\0"); 

keyTable.Add("39","0\t \t \t \t\0\t\0\t\0"); 

keyTable.Add("56","0\t<\t>\t\0\t\\\t\0\t\0"); 
keyTable.Add("53","0\t.\t.\t\0\t\0\t\0\t\0"); 
}
/// <summary>
/// Adds the Swiss French layout with the same keys as the Swiss German table. On "1a", "27" and
/// "28" the two characters appear in the opposite order, for example "è" before "ü", and each row
/// begins with 0 and has no uppercase fields.
/// </summary>
private void KeyTableSwissFrench(System.Collections.Hashtable keyTable)
{
keyTable.Add("02","0\t1\t\t+\t\0\t¦\t"); 
keyTable.Add("03","0\t2\t\t\"\t\0\t@\t"); 
keyTable.Add("04","0\t3\t\t*\t\0\t#\t"); 
keyTable.Add("05","0\t4\t\tç\t\0\t°\t"); 
keyTable.Add("06","0\t5\t\t%\t\0\t§\t"); 
keyTable.Add("07","0\t6\t\t&\t\0\t¬\t"); 
keyTable.Add("08","0\t7\t\t/\t\0\t|\t"); 
keyTable.Add("09","0\t8\t\t(\t\0\t¢\t"); 
keyTable.Add("0a","0\t9\t\t)\t\0\t\0\t"); 
keyTable.Add("0b","0\t0\t\t=\t\0\t\0\t"); 
keyTable.Add("0c","0\t'\t?\t\0\t´@\t"); 
keyTable.Add("0d","0\t^@\t`@\t\0\t~@\t"); 

// The letter rows in this table have empty fields around the uppercase letter. This row splits to
// "1", "q", "", "Q", "", "\0", "\0", "", which is eight fields, where "1a" splits to six.
keyTable.Add("10","1\tq\t\tQ\t\t\0\t\0\t"); 
keyTable.Add("11","1\tw\t\tW\t\t\0\t\0\t"); 
keyTable.Add("12","1\te\t\tE\t\t\0\t€\t"); 
keyTable.Add("13","1\tr\t\tR\t\t\0\t\0\t"); 
keyTable.Add("14","1\tt\t\tT\t\t\0\t\0\t"); 
keyTable.Add("15","1\tz\t\tZ\t\t\0\t\0\t"); 
keyTable.Add("16","1\tu\t\tU\t\t\0\t\0\t"); 
keyTable.Add("17","1\ti\t\tI\t\t\0\t\0\t"); 
keyTable.Add("18","1\to\t\tO\t\t\0\t\0\t"); 
keyTable.Add("19","1\tp\t\tP\t\t\0\t\0\t"); 
keyTable.Add("1a","0\tè\tü\t\0\t[\t"); 
keyTable.Add("1b","0\t¨@\t!\t\0\t]\t"); 

keyTable.Add("1e","1\ta\t\tA\t\t\0\t\0\t"); 
keyTable.Add("1f","1\ts\t\tS\t\t\0\t\0\t"); 
keyTable.Add("20","1\td\t\tD\t\t\0\t\0\t"); 
keyTable.Add("21","1\tf\t\tF\t\t\0\t\0\t"); 
keyTable.Add("22","1\tg\t\tG\t\t\0\t\0\t"); 
keyTable.Add("23","1\th\t\tH\t\t\0\t\0\t"); 
keyTable.Add("24","1\tj\t\tJ\t\t\0\t\0\t"); 
keyTable.Add("25","1\tk\t\tK\t\t\0\t\0\t"); 
keyTable.Add("26","1\tl\t\tL\t\t\0\t\0\t"); 
keyTable.Add("27","0\té\tö\t\0\t\0\t"); 
keyTable.Add("28","0\tà\tä\t\0\t{\t"); 
keyTable.Add("29","0\t§\t°\t\0\t\0\t"); 
keyTable.Add("2b","0\t$\t£\t\0\t}\t"); 

keyTable.Add("2c","1\ty\t\tY\t\t\0\t\0\t"); 
keyTable.Add("2d","1\tx\t\tX\t\t\0\t\0\t"); 
keyTable.Add("2e","1\tc\t\tC\t\t\0\t\0\t"); 
keyTable.Add("2f","1\tv\t\tV\t\t\0\t\0\t"); 
keyTable.Add("30","1\tb\t\tB\t\t\0\t\0\t"); 
keyTable.Add("31","1\tn\t\tN\t\t\0\t\0\t"); 
keyTable.Add("32","1\tm\t\tM\t\t\0\t\0\t"); 
keyTable.Add("33","0\t,\t;\t\0\t\0\t"); 
keyTable.Add("34","0\t.\t:\t\0\t\0\t"); 
keyTable.Add("35","0\t-\t_\t\0\t\0\t"); 

keyTable.Add("39","0\t \t \t \t\0\t"); 

keyTable.Add("56","0\t<\t>\t\0\t\\\t"); 
keyTable.Add("53","0\t.\t.\t\0\t\0\t"); 
}
	
/// <summary>
/// Adds the Spanish variation layout in the same row styles as the Swiss French table. Digit rows
/// have an empty third field, and the letter rows from "1e" to "25" carry an extra symbol where
/// most other letters have "\0".
/// </summary>
private void KeyTableSpanishVariation(System.Collections.Hashtable keyTable)
{
keyTable.Add("02","0\t1\t\tª\t\0\t|\t"); 
keyTable.Add("03","0\t2\t\t\"\t\0\t@\t"); 
keyTable.Add("04","0\t3\t\t/\t\0\t#\t"); 
keyTable.Add("05","0\t4\t\t(\t\0\t¼\t"); 
keyTable.Add("06","0\t5\t\t)\t\0\t½\t"); 
keyTable.Add("07","0\t6\t\t¡\t\0\t¬\t"); 
keyTable.Add("08","0\t7\t\t!\t\0\t_\t"); 
keyTable.Add("09","0\t8\t\t¿\t\0\t#\t"); 
keyTable.Add("0a","0\t9\t\t?\t\0\t§\t"); 
// "₧" is stored as the fourth field and a single backslash (written "\\") as the sixth.
keyTable.Add("0b","0\t0\t\t₧\t\0\t\\\t"); 
keyTable.Add("0c","0\t-\t+\t\0\t*\t"); 
// The same suffixed "¨@" string fills both the second and third fields.
keyTable.Add("0d","0\t¨@\t¨@\t\0\t~@\t"); 

keyTable.Add("10","1\tq\t\tQ\t\t\0\t\0\t"); 
keyTable.Add("11","1\tw\t\tW\t\t\0\t\0\t"); 
keyTable.Add("12","1\te\t\tE\t\t\0\t€\t"); 
keyTable.Add("13","1\tr\t\tR\t\t\0\t\0\t"); 
keyTable.Add("14","1\tt\t\tT\t\t\0\t\0\t"); 
keyTable.Add("15","1\ty\t\tY\t\t\0\t\0\t"); 
keyTable.Add("16","1\tu\t\tU\t\t\0\t\0\t"); 
keyTable.Add("17","1\ti\t\tI\t\t\0\t\0\t"); 
keyTable.Add("18","1\to\t\tO\t\t\0\t\0\t"); 
keyTable.Add("19","1\tp\t\tP\t\t\0\t\0\t"); 
// This row begins with 1 even though its characters are "÷" and "×", so that field does not depend
// on whether the characters are letters.
keyTable.Add("1a","1\t÷\t×\t\0\t[\t"); 
keyTable.Add("1b","0\t`@\t`@\t\0\t]\t"); 

keyTable.Add("1e","1\ta\t\tA\t\t\0\t$\t"); 
keyTable.Add("1f","1\ts\t\tS\t\t\0\t&\t"); 
keyTable.Add("20","1\td\t\tD\t\t\0\t@\t"); 
keyTable.Add("21","1\tf\t\tF\t\t\0\t[\t"); 
keyTable.Add("22","1\tg\t\tG\t\t\0\t]\t"); 
keyTable.Add("23","1\th\t\tH\t\t\0\t|\t"); 
keyTable.Add("24","1\tj\t\tJ\t\t\0\t£\t"); 
keyTable.Add("25","1\tk\t\tK\t\t\0\t±\t"); 
keyTable.Add("26","1\tl\t\tL\t\t\0\t\0\t"); 
keyTable.Add("27","1\tñ\tÑ\t\0\t~\t"); 
keyTable.Add("28","1\tç\tÇ\t\0\t{\t"); 
keyTable.Add("29","0\t'\t·\t\0\t\\\t"); 
keyTable.Add("2b","0\t´@\t´@\t\0\t}\t"); 

keyTable.Add("2c","1\tz\t\tZ\t\t\0\t\0\t"); 
keyTable.Add("2d","1\tx\t\tX\t\t\0\t\0\t"); 
keyTable.Add("2e","1\tc\t\tC\t\t\0\t\0\t"); 
keyTable.Add("2f","1\tv\t\tV\t\t\0\t\0\t"); 
keyTable.Add("30","1\tb\t\tB\t\t\0\t\0\t"); 
keyTable.Add("31","1\tn\t\tN\t\t\0\t\0\t"); 
keyTable.Add("32","1\tm\t\tM\t\t\0\t\0\t"); 
keyTable.Add("33","0\t,\t;\t\0\t\0\t"); 
keyTable.Add("34","0\t.\t:\t\0\t^@\t"); 
keyTable.Add("35","0\t=\t%\t\0\t\0\t"); 

keyTable.Add("39","0\t \t \t \t\0\t"); 

keyTable.Add("56","0\t<\t>\t\0\t\0\t"); 
keyTable.Add("53","0\t.\t.\t\0\t\0\t"); 
}
	/// <summary>
	/// Public entry point that takes a text and a Keyboards value and forwards them to the
	/// three-argument Initialize, with a fixed point placed first.
	/// </summary>
	public void Initialize( string text, Keyboards keyboardType )
	{
		// Both coordinates are -1, and the point is passed on unchanged. The three-argument
		// overload decides how that value is used.
		Point inc = new Point(-1,-1);
		Initialize(inc,text, keyboardType);
	}
	}
}

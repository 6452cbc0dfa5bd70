/*
 * Fills a Hashtable passed in by the caller with fixed rows of key characters. There is one method
 * per table, and each adds the same 50 two-character keys, written with hex digits, in the same
 * order. Each key maps to a string of fields separated by tab characters, so a field's meaning
 * rests on its position. The methods read no state of the panel and only call Add on the table
 * they are given. Hashtable.Add throws ArgumentException on a key already present, so just one of
 * these methods can fill a given table, and that table must not already hold these keys.
 */
using System.Collections;
using System.Windows.Forms;
using PRIROLOR.BasicEnv;

namespace PRIROLOR.BasicEnv.Presentation {
	public partial class CppKeyboardPanel : CppCompositeControl, IModalControl {

		#region キー配列データテーブル

		/// <summary>
		/// Adds 50 rows, and the first field of every value is "0" or "1". Positions with no
		/// character hold either an empty field or "\0", which is a single NUL character. Empty
		/// fields fall in different places in different rows: a letter row such as "1\ta\t\tA…"
		/// splits on tab into ten fields, while "1\t)\t°…" splits into eight. Copy the shape of a
		/// similar row before adding one. A null table throws NullReferenceException at this first
		/// Add.
		/// </summary>
		private void KeyTableBelgianFrench(Hashtable keyTable) {
			// Worked split on '\t': this row gives "1","&","1","","\0","","|","","\0", which is
			// nine fields with '|' in the seventh.
			keyTable.Add("02",	"1\t&\t1\t\t\0\t\t|\t\t\0" );
			keyTable.Add("03",	"1\té\t2\t\t\0\t\t@\t\t\0" );
			// The escape \" here and \' on the next row each put one quote character into the
			// field, not two.
			keyTable.Add("04",	"1\t\"\t3\t\t\0\t\t#\t\t\0" );
			keyTable.Add("05",	"1\t\'\t4\t\t\0\t\t{\t\t\0" );
			keyTable.Add("06",	"1\t(\t5\t\t\0\t\t[\t\t\0" );
			keyTable.Add("07",	"1\t§\t6\t\t\0\t\t^\t\t\0" );
			keyTable.Add("08",	"1\tè\t7\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("09",	"1\t!\t8\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("0a",	"1\tç\t9\t\t\0\t\t{\t\t\0" );
			keyTable.Add("0b",	"1\tà\t0\t\t\0\t\t}\t\t\0" );
			keyTable.Add("0c",	"1\t)\t°\t\0\t\t\0\t\t\0" );
			keyTable.Add("0d",	"1\t-\t_\t\0\t\t\0\t\t\0" );
			keyTable.Add("10",	"1\ta\t\tA\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("11",	"1\tz\t\tZ\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("12",	"1\te\t\tE\t\t\0\t\t€\t\t\0" );
			keyTable.Add("13",	"1\tr\t\tR\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("14",	"1\tt\t\tT\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("15",	"1\ty\t\tY\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("16",	"1\tu\t\tU\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("17",	"1\ti\t\tI\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("18",	"1\to\t\tO\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("19",	"1\tp\t\tP\t\t\0\t\t\0\t\t\0" );
			// Some fields carry a trailing '@' after the character, as in "^@" and "¨@" here. The
			// '@' is part of the field text, so these fields are two characters long and the pair
			// must be edited together.
			keyTable.Add("1a",	"1\t^@\t¨@\t\0\t\t[\t\t\0" );
			keyTable.Add("1b",	"1\t$\t*\t\0\t\t]\t\t\0" );
			keyTable.Add("1e",	"1\tq\t\tQ\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("1f",	"1\ts\t\tS\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("20",	"1\td\t\tD\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("21",	"1\tf\t\tF\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("22",	"1\tg\t\tG\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("23",	"1\th\t\tH\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("24",	"1\tj\t\tJ\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("25",	"1\tk\t\tK\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("26",	"1\tl\t\tL\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("27",	"1\tm\t\tM\t\t\0\t\t\0\t\t\0" );
			// Split on tab, this row gives "1","ù","%","\0","","´@","","´@", so the same
			// two-character value sits in the sixth and eighth fields.
			keyTable.Add("28",	"1\tù\t%\t\0\t\t´@\t\t´@" );
			// Unlike the rows around it, this row's first field is "0". The same holds for "39",
			// "56" and "53" at the end of this method.
			keyTable.Add("29",	"0\t²\t³\t\0\t\t\0\t\t\0" );
			keyTable.Add("2b",	"1\tµ\t£\t\0\t\t`@\t\t`@" );
			keyTable.Add("2c",	"1\tw\t\tW\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("2d",	"1\tx\t\tX\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("2e",	"1\tc\t\tC\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("2f",	"1\tv\t\tV\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("30",	"1\tb\t\tB\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("31",	"1\tn\t\tN\t\t\0\t\t\0\t\t\0" );
			keyTable.Add("32",	"1\t,\t?\t\0\t\t\0\t\t\0" );
			keyTable.Add("33",	"1\t;\t.\t\0\t\t\0\t\t\0" );
			keyTable.Add("34",	"1\t:\t/\t\0\t\t\0\t\t\0" );
			keyTable.Add("35",	"1\t=\t+\t\0\t\t~@\t\t~@" );
			// Splits into "0"," "," "," ","","\0","","\0", so a space character fills three
			// fields.
			keyTable.Add("39",	"0\t \t \t \t\t\0\t\t\0" );
			// "\\" is one backslash character in the fifth field.
			keyTable.Add("56",	"0\t<\t>\t\0\t\t\\\t\t\0" );
			// "53" is added after "56". Hashtable lookups and enumeration do not depend on
			// insertion order, so this order has no effect.
			keyTable.Add("53",	"0\t,\t,\t\0\t\t\0\t\t\0" );
		}

		/// <summary>
		/// Values here are shorter and end with a tab, so splitting on tab always leaves a trailing
		/// empty field.
		/// </summary>
		private void KeyTableBulgarian(Hashtable keyTable) {
			// Worked split: "0","1","","!","\0","", which is six fields. Letter rows such as "11"
			// have no empty field between the two characters and give five.
			keyTable.Add("02",	"0\t1\t\t!\t\0\t"			);
			keyTable.Add("03",	"0\t2\t\t?\t\0\t"			);
			keyTable.Add("04",	"0\t3\t\t+\t\0\t"			);
			keyTable.Add("05",	"0\t4\t\t\"\t\0\t"			);
			keyTable.Add("06",	"0\t5\t\t%\t\0\t"			);
			keyTable.Add("07",	"0\t6\t\t=\t\0\t"			);
			keyTable.Add("08",	"0\t7\t\t:\t\0\t"			);
			keyTable.Add("09",	"0\t8\t\t/\t\0\t"			);
			keyTable.Add("0a",	"0\t9\t\t_\t\0\t"			);
			keyTable.Add("0b",	"0\t0\t\t№\t\0\t"			);
			// This row splits into five fields, but "0d" on the next line, with an extra tab after
			// 'V', gives six. Row lengths are not uniform even within this method.
			keyTable.Add("0c",	"0\t-\tІ\t\0\t"				);
			keyTable.Add("0d",	"0\t.\tV\t\t\0\t"			);
			keyTable.Add("10",	"0\t,\tы\t\0\t"				);
			keyTable.Add("11",	"1\tу\tУ\t\0\t"				);
			keyTable.Add("12",	"1\tе\tЕ\t\0\t"				);
			keyTable.Add("13",	"1\tи\tИ\t\0\t"				);
			keyTable.Add("14",	"1\tш\tШ\t\0\t"				);
			keyTable.Add("15",	"1\tщ\tЩ\t\0\t"				);
			keyTable.Add("16",	"1\tк\tК\t\0\t"				);
			keyTable.Add("17",	"1\tс\tС\t\0\t"				);
			keyTable.Add("18",	"1\tд\tД\t\0\t"				);
			keyTable.Add("19",	"1\tз\tЗ\t\0\t"				);
			keyTable.Add("1a",	"1\tц\tЦ\t\0\t"				);
			keyTable.Add("1b",	"0\t;\t§\t\0\t"				);
			keyTable.Add("1e",	"1\tь\tЬ\t\0\t"				);
			keyTable.Add("1f",	"1\tя\tЯ\t\0\t"				);
			keyTable.Add("20",	"1\tа\tА\t\0\t"				);
			keyTable.Add("21",	"1\tо\tО\t\0\t"				);
			keyTable.Add("22",	"1\tж\tЖ\t\0\t"				);
			keyTable.Add("23",	"1\tг\tГ\t\0\t"				);
			keyTable.Add("24",	"1\tт\tТ\t\0\t"				);
			keyTable.Add("25",	"1\tн\tН\t\0\t"				);
			keyTable.Add("26",	"1\tв\tВ\t\0\t"				);
			keyTable.Add("27",	"1\tм\tМ\t\0\t"				);
			keyTable.Add("28",	"1\tч\tЧ\t\0\t"				);
			keyTable.Add("29",	"0\t`\t~\t\0\t"				);
			keyTable.Add("2b",	"0\t(\t)\t\0\t"				);
			keyTable.Add("2c",	"1\tю\tЮ\t\0\t"				);
			keyTable.Add("2d",	"1\tй\tЙ\t\0\t"				);
			keyTable.Add("2e",	"1\tъ\tЪ\t\0\t"				);
			keyTable.Add("2f",	"1\tэ\tЭ\t\0\t"				);
			keyTable.Add("30",	"1\tф\tФ\t\0\t"				);
			keyTable.Add("31",	"1\tх\tХ\t\0\t"				);
			keyTable.Add("32",	"1\tп\tП\t\0\t"				);
			keyTable.Add("33",	"1\tр\tР\t\0\t"				);
			keyTable.Add("34",	"1\tл\tЛ\t\0\t"				);
			keyTable.Add("35",	"1\tб\tБ\t\0\t"				);
			// The space row splits into "0"," "," "," ","". It has no "\0" field, unlike every
			// other row in this method.
			keyTable.Add("39",	"0\t \t \t \t"				);
			keyTable.Add("56",	"0\t\\\t|\t\0\t"			);
			keyTable.Add("53",	"0\t,\t,\t\0\t"				);
		}

		/// <summary>
		/// Letter rows here split into nine fields, for example "1","q","","Q","","\0","","\0","".
		/// Digit rows split into eight, for example "0","1","","!","\0","","¹","".
		/// </summary>
		private void KeyTableDutch(Hashtable keyTable) {
			keyTable.Add("02",	"0\t1\t\t!\t\0\t\t¹\t"		);
			keyTable.Add("03",	"0\t2\t\t\"\t\0\t\t²\t"		);
			keyTable.Add("04",	"0\t3\t\t#\t\0\t\t³\t"		);
			keyTable.Add("05",	"0\t4\t\t$\t\0\t\t¼\t"		);
			keyTable.Add("06",	"0\t5\t\t%\t\0\t\t½\t"		);
			keyTable.Add("07",	"0\t6\t\t&\t\0\t\t¾\t"		);
			keyTable.Add("08",	"0\t7\t\t_\t\0\t\t£\t"		);
			keyTable.Add("09",	"0\t8\t\t(\t\0\t\t{\t"		);
			keyTable.Add("0a",	"0\t9\t\t)\t\0\t\t}\t"		);
			keyTable.Add("0b",	"0\t0\t\t\'\t\0\t\t\0\t"	);
			keyTable.Add("0c",	"0\t/\t?\t\0\t\t\\\t"		);
			// Both "~@" and "¸@" carry the trailing '@' described above, and here it sits in the
			// third and sixth fields.
			keyTable.Add("0d",	"0\t°\t~@\t\0\t\t¸@\t"		);
			keyTable.Add("10",	"1\tq\t\tQ\t\t\0\t\t\0\t"	);
			keyTable.Add("11",	"1\tw\t\tW\t\t\0\t\t\0\t"	);
			keyTable.Add("12",	"1\te\t\tE\t\t\0\t\t€\t"	);
			keyTable.Add("13",	"1\tr\t\tR\t\t\0\t\t¶\t"	);
			keyTable.Add("14",	"1\tt\t\tT\t\t\0\t\t\0\t"	);
			keyTable.Add("15",	"1\ty\t\tY\t\t\0\t\t\0\t"	);
			keyTable.Add("16",	"1\tu\t\tU\t\t\0\t\t\0\t"	);
			keyTable.Add("17",	"1\ti\t\tI\t\t\0\t\t\0\t"	);
			keyTable.Add("18",	"1\to\t\tO\t\t\0\t\t\0\t"	);
			keyTable.Add("19",	"1\tp\t\tP\t\t\0\t\t\0\t"	);
			// The first field is "0" on this row, while the letter rows around it use "1".
			keyTable.Add("1a",	"0\t¨@\t^@\t\0\t\t\0\t"		);
			keyTable.Add("1b",	"0\t*\t|\t\0\t\t\0\t"		);
			keyTable.Add("1e",	"1\ta\t\tA\t\t\0\t\t\0\t"	);
			keyTable.Add("1f",	"1\ts\t\tS\t\t\0\t\tß\t"	);
			keyTable.Add("20",	"1\td\t\tD\t\t\0\t\t\0\t"	);
			keyTable.Add("21",	"1\tf\t\tF\t\t\0\t\t\0\t"	);
			keyTable.Add("22",	"1\tg\t\tG\t\t\0\t\t\0\t"	);
			keyTable.Add("23",	"1\th\t\tH\t\t\0\t\t\0\t"	);
			keyTable.Add("24",	"1\tj\t\tJ\t\t\0\t\t\0\t"	);
			keyTable.Add("25",	"1\tk\t\tK\t\t\0\t\t\0\t"	);
			keyTable.Add("26",	"1\tl\t\tL\t\t\0\t\t\0\t"	);
			keyTable.Add("27",	"0\t+\t±\t\0\t\t\0\t"		);
			keyTable.Add("28",	"0\t´@\t`@\t\0\t\t\0\t"		);
			keyTable.Add("29",	"0\t@\t§\t\0\t\t¬\t"		);
			keyTable.Add("2b",	"0\t<\t>\t\0\t\t\0\t"		);
			keyTable.Add("2c",	"1\tz\t\tZ\t\t\0\t\t«\t"	);
			keyTable.Add("2d",	"1\tx\t\tX\t\t\0\t\t»\t"	);
			keyTable.Add("2e",	"1\tc\t\tC\t\t\0\t\t¢\t"	);
			keyTable.Add("2f",	"1\tv\t\tV\t\t\0\t\t\0\t"	);
			keyTable.Add("30",	"1\tb\t\tB\t\t\0\t\t\0\t"	);
			keyTable.Add("31",	"1\tn\t\tN\t\t\0\t\t\0\t"	);
			keyTable.Add("32",	"1\tm\t\tM\t\t\0\t\tµ\t"	);
			keyTable.Add("33",	"0\t,\t;\t\0\t\t\0\t"		);
			keyTable.Add("34",	"0\t.\t:\t\0\t\t·\t"		);
			keyTable.Add("35",	"0\t-\t=\t\0\t\t\0\t"		);
			keyTable.Add("39",	"0\t \t \t \t\t\0\t"		);
			keyTable.Add("56",	"0\t]\t[\t\0\t\t¦\t"		);
			keyTable.Add("53",	"0\t,\t,\t\0\t\t\0\t"		);
		}
		
		/// <summary>
		/// Rows here have one empty field fewer than the rows in the previous method.
		/// "1\tq\t\tQ\t\t\0\t\0\t" splits into eight fields, and "0\t1\t\t!\t\0\t±\t" into seven.
		/// </summary>
		private void KeyTableCanadianFrench(Hashtable keyTable) {
			keyTable.Add("02",	"0\t1\t\t!\t\0\t±\t"			);
			keyTable.Add("03",	"0\t2\t\t\"\t\0\t@\t"			);
			keyTable.Add("04",	"0\t3\t\t/\t\0\t£\t"			);
			keyTable.Add("05",	"0\t4\t\t$\t\0\t¢\t"			);
			keyTable.Add("06",	"0\t5\t\t%\t\0\t¤\t"			);
			keyTable.Add("07",	"0\t6\t\t?\t\0\t¬\t"			);
			keyTable.Add("08",	"0\t7\t\t&\t\0\t¦\t"			);
			keyTable.Add("09",	"0\t8\t\t*\t\0\t²\t"			);
			keyTable.Add("0a",	"0\t9\t\t(\t\0\t³\t"			);
			keyTable.Add("0b",	"0\t0\t\t)\t\0\t¼\t"			);
			keyTable.Add("0c",	"0\t-\t_\t\0\t½\t"				);
			keyTable.Add("0d",	"0\t=\t+\t\0\t¾\t"				);
			keyTable.Add("10",	"1\tq\t\tQ\t\t\0\t\0\t"			);
			keyTable.Add("11",	"1\tw\t\tW\t\t\0\t\0\t"			);
			keyTable.Add("12",	"1\te\t\tE\t\t\0\t\0\t"			);
			keyTable.Add("13",	"1\tr\t\tR\t\t\0\t\0\t"			);
			keyTable.Add("14",	"1\tt\t\tT\t\t\0\t\0\t"			);
			keyTable.Add("15",	"1\ty\t\tY\t\t\0\t\0\t"			);
			keyTable.Add("16",	"1\tu\t\tU\t\t\0\t\0\t"			);
			keyTable.Add("17",	"1\ti\t\tI\t\t\0\t\0\t"			);
			keyTable.Add("18",	"1\to\t\tO\t\t\0\t§\t"			);
			keyTable.Add("19",	"1\tp\t\tP\t\t\0\t¶\t"			);
			// Both character fields hold the same two-character value "^@".
			keyTable.Add("1a",	"0\t^@\t^@\t\0\t[\t"			);
			keyTable.Add("1b",	"0\t¸@\t¨@\t\0\t]\t"			);
			keyTable.Add("1e",	"1\ta\t\tA\t\t\0\t\0\t"			);
			keyTable.Add("1f",	"1\ts\t\tS\t\t\0\t\0\t"			);
			keyTable.Add("20",	"1\td\t\tD\t\t\0\t\0\t"			);
			keyTable.Add("21",	"1\tf\t\tF\t\t\0\t\0\t"			);
			keyTable.Add("22",	"1\tg\t\tG\t\t\0\t\0\t"			);
			keyTable.Add("23",	"1\th\t\tH\t\t\0\t\0\t"			);
			keyTable.Add("24",	"1\tj\t\tJ\t\t\0\t\0\t"			);
			keyTable.Add("25",	"1\tk\t\tK\t\t\0\t\0\t"			);
			keyTable.Add("26",	"1\tl\t\tL\t\t\0\t\0\t"			);
			keyTable.Add("27",	"0\t;\t:\t\0\t~\t"				);
			keyTable.Add("28",	"0\t`@\t`@\t\0\t{\t"			);
			keyTable.Add("29",	"0\t#\t|\t\0\t\\\t"				);
			keyTable.Add("2b",	"0\t<\t>\t\0\t}\t"				);
			keyTable.Add("2c",	"1\tz\t\tZ\t\t\0\t\0\t"			);
			keyTable.Add("2d",	"1\tx\t\tX\t\t\0\t\0\t"			);
			keyTable.Add("2e",	"1\tc\t\tC\t\t\0\t\0\t"			);
			keyTable.Add("2f",	"1\tv\t\tV\t\t\0\t\0\t"			);
			keyTable.Add("30",	"1\tb\t\tB\t\t\0\t\0\t"			);
			keyTable.Add("31",	"1\tn\t\tN\t\t\0\t\0\t"			);
			keyTable.Add("32",	"1\tm\t\tM\t\t\0\tµ\t"			);
			keyTable.Add("33",	"0\t,\t'\t\0\t¯\t"				);
			keyTable.Add("34",	"0\t.\t.\t\0\t\u00AD\t"			);
			// Unlike the other symbol rows in this method, this row starts with "1" and holds a
			// lower- and upper-case pair.
			keyTable.Add("35",	"1\té\tÉ\t\0\t´@\t"			);
			keyTable.Add("39",	"0\t \t \t \t\0\t"				);
			keyTable.Add("56",	"0\t«\t»\t\0\t°\t"				);
			// The Canadian table is the only one of the six that maps "53" to '.'; the others map
			// it to ','.
			keyTable.Add("53",	"0\t.\t.\t\0\t\0\t"				);
		}

		/// <summary>
		/// Rows follow the same field shapes as the previous method. Digit rows split into seven
		/// fields and letter rows into five, such as "1","ε","Ε","\0","€","" on the "12" row.
		/// </summary>
		private void KeyTableGreek(Hashtable keyTable) {
			keyTable.Add("02",	"0\t1\t\t!\t\0\t\0\t"			);
			keyTable.Add("03",	"0\t2\t\t@\t\0\t²\t"			);
			keyTable.Add("04",	"0\t3\t\t#\t\0\t³\t"			);
			keyTable.Add("05",	"0\t4\t\t$\t\0\t£\t"			);
			keyTable.Add("06",	"0\t5\t\t%\t\0\t§\t"			);
			keyTable.Add("07",	"0\t6\t\t^\t\0\t¶\t"			);
			keyTable.Add("08",	"0\t7\t\t&\t\0\t\0\t"			);
			keyTable.Add("09",	"0\t8\t\t*\t\0\t¤\t"			);
			keyTable.Add("0a",	"0\t9\t\t(\t\0\t¦\t"			);
			keyTable.Add("0b",	"0\t0\t\t)\t\0\t°\t"			);
			keyTable.Add("0c",	"0\t-\t_\t\0\t±\t"				);
			keyTable.Add("0d",	"0\t=\t+\t\0\t½\t"				);
			// Keys "10" and "11" start with "0" here even though they sit in the letter block,
			// where most rows start with "1".
			keyTable.Add("10",	"0\t;\t:\t\0\t\0\t"				);
			// The second character field carries the trailing '@' form "΅@", which appears again
			// in the fifth field of row "27".
			keyTable.Add("11",	"0\tς\t΅@\t\0\t\0\t"			);
			keyTable.Add("12",	"1\tε\tΕ\t\0\t€\t"				);
			keyTable.Add("13",	"1\tρ\tΡ\t\0\t®\t"				);
			keyTable.Add("14",	"1\tτ\tΤ\t\0\t\0\t"				);
			keyTable.Add("15",	"1\tυ\tΥ\t\0\t¥\t"				);
			keyTable.Add("16",	"1\tθ\tΘ\t\0\t\0\t"				);
			keyTable.Add("17",	"1\tι\tΙ\t\0\t\0\t"				);
			keyTable.Add("18",	"1\tο\tΟ\t\0\t\0\t"				);
			keyTable.Add("19",	"1\tπ\tΠ\t\0\t\0\t"				);
			keyTable.Add("1a",	"0\t[\t{\t\0\t«\t"				);
			keyTable.Add("1b",	"0\t]\t}\t\0\t»\t"				);
			keyTable.Add("1e",	"1\tα\tΑ\t\0\t\0\t"				);
			keyTable.Add("1f",	"1\tσ\tΣ\t\0\t\0\t"				);
			keyTable.Add("20",	"1\tδ\tΔ\t\0\t\0\t"				);
			keyTable.Add("21",	"1\tφ\tΦ\t\0\t\0\t"				);
			keyTable.Add("22",	"1\tγ\tΓ\t\0\t\0\t"				);
			keyTable.Add("23",	"1\tη\tΗ\t\0\t\0\t"				);
			keyTable.Add("24",	"1\tξ\tΞ\t\0\t\0\t"				);
			keyTable.Add("25",	"1\tκ\tΚ\t\0\t\0\t"				);
			keyTable.Add("26",	"1\tλ\tΛ\t\0\t\0\t"				);
			// Three fields in this row carry the trailing '@': "΄@", "¨@" and "΅@".
			keyTable.Add("27",	"0\t΄@\t¨@\t\0\t΅@\t"			);
			keyTable.Add("28",	"0\t'\t\"\t\0\t\0\t"			);
			keyTable.Add("29",	"0\t`\t~\t\0\t\0\t"				);
			keyTable.Add("2b",	"0\t\\\t|\t\0\t¬\t"				);
			keyTable.Add("2c",	"1\tζ\tΖ\t\0\t\0\t"				);
			keyTable.Add("2d",	"1\tχ\tΧ\t\0\t\0\t"				);
			keyTable.Add("2e",	"1\tψ\tΨ\t\0\t©\t"				);
			keyTable.Add("2f",	"1\tω\tΩ\t\0\t\0\t"				);
			keyTable.Add("30",	"1\tβ\tΒ\t\0\t\0\t"				);
			keyTable.Add("31",	"1\tν\tΝ\t\0\t\0\t"				);
			keyTable.Add("32",	"1\tμ\tΜ\t\0\t\0\t"				);
			keyTable.Add("33",	"0\t,\t<\t\0\t\0\t"				);
			keyTable.Add("34",	"0\t.\t>\t\0\t\0\t"				);
			keyTable.Add("35",	"0\t/\t?\t\0\t\0\t"				);
			keyTable.Add("39",	"0\t \t \t \t\0\t"				);
			keyTable.Add("56",	"0\t<\t>\t\0\t\0\t"				);
			keyTable.Add("53",	"0\t,\t,\t\0\t\0\t"				);
		}

		/// <summary>
		/// Digit rows "02" to "0a" put mostly two-character '@' values in the sixth field. Rows
		/// "0b" to "0d" hold letter pairs and start with "1".
		/// </summary>
		private void KeyTableHungarian(Hashtable keyTable) {
			keyTable.Add("02",	"0\t1\t\t\'\t\0\t~\t"			);
			keyTable.Add("03",	"0\t2\t\t\"\t\0\tˇ@\t"			);
			keyTable.Add("04",	"0\t3\t\t+\t\0\t^@\t"			);
			keyTable.Add("05",	"0\t4\t\t!\t\0\t˘@\t"			);
			keyTable.Add("06",	"0\t5\t\t%\t\0\t°@\t"			);
			keyTable.Add("07",	"0\t6\t\t/\t\0\t˛@\t"			);
			keyTable.Add("08",	"0\t7\t\t=\t\0\t`\t"			);
			keyTable.Add("09",	"0\t8\t\t(\t\0\t˙@\t"			);
			keyTable.Add("0a",	"0\t9\t\t)\t\0\t´@\t"			);
			// Within the digit block, this row and the two after it start with "1" and use the
			// shorter five-character-field shape of the symbol rows, with a trailing empty sixth
			// field.
			keyTable.Add("0b",	"1\tö\tÖ\t\0\t˝@\t"				);
			keyTable.Add("0c",	"1\tü\tÜ\t\0\t¨@\t"				);
			keyTable.Add("0d",	"1\tó\tÓ\t\0\t¸@\t"				);
			// "\\" gives one backslash in the sixth field. Letter rows here split into seven
			// fields: "1","q","","Q","","\0","\\".
			keyTable.Add("10",	"1\tq\t\tQ\t\t\0\t\\\t"			);
			keyTable.Add("11",	"1\tw\t\tW\t\t\0\t|\t"			);
			keyTable.Add("12",	"1\te\t\tE\t\t\0\tÄ\t"			);
			keyTable.Add("13",	"1\tr\t\tR\t\t\0\t\0\t"			);
			keyTable.Add("14",	"1\tt\t\tT\t\t\0\t\0\t"			);
			keyTable.Add("15",	"1\tz\t\tZ\t\t\0\t\0\t"			);
			keyTable.Add("16",	"1\tu\t\tU\t\t\0\t€\t"			);
			keyTable.Add("17",	"1\ti\t\tI\t\t\0\tÍ\t"			);
			keyTable.Add("18",	"1\to\t\tO\t\t\0\t\0\t"			);
			keyTable.Add("19",	"1\tp\t\tP\t\t\0\t\0\t"			);
			keyTable.Add("1a",	"1\tő\tŐ\t\0\t÷\t"				);
			keyTable.Add("1b",	"1\tú\tÚ\t\0\t×\t"				);
			keyTable.Add("1e",	"1\ta\t\tA\t\t\0\tä\t"			);
			keyTable.Add("1f",	"1\ts\t\tS\t\t\0\tđ\t"			);
			keyTable.Add("20",	"1\td\t\tD\t\t\0\tĐ\t"			);
			keyTable.Add("21",	"1\tf\t\tF\t\t\0\t[\t"			);
			keyTable.Add("22",	"1\tg\t\tG\t\t\0\t]\t"			);
			keyTable.Add("23",	"1\th\t\tH\t\t\0\t\0\t"			);
			keyTable.Add("24",	"1\tj\t\tJ\t\t\0\tí\t"			);
			keyTable.Add("25",	"1\tk\t\tK\t\t\0\tł\t"			);
			keyTable.Add("26",	"1\tl\t\tL\t\t\0\tŁ\t"			);
			keyTable.Add("27",	"1\té\tÉ\t\0\t$\t"				);
			keyTable.Add("28",	"1\tá\tÁ\t\0\tß\t"				);
			// Row "29" holds '0' and '§' in the digit-row shape, with an empty field between them.
			keyTable.Add("29",	"0\t0\t\t§\t\0\t\0\t"			);
			keyTable.Add("2b",	"1\tű\tŰ\t\0\t¤\t"				);
			keyTable.Add("2c",	"1\ty\t\tY\t\t\0\t>\t"			);
			keyTable.Add("2d",	"1\tx\t\tX\t\t\0\t#\t"			);
			keyTable.Add("2e",	"1\tc\t\tC\t\t\0\t&\t"			);
			keyTable.Add("2f",	"1\tv\t\tV\t\t\0\t@\t"			);
			keyTable.Add("30",	"1\tb\t\tB\t\t\0\t{\t"			);
			keyTable.Add("31",	"1\tn\t\tN\t\t\0\t}\t"			);
			keyTable.Add("32",	"1\tm\t\tM\t\t\0\t<\t"			);
			keyTable.Add("33",	"0\t,\t?\t\0\t;\t"				);
			keyTable.Add("34",	"0\t.\t:\t\0\t>\t"				);
			keyTable.Add("35",	"0\t-\t_\t\0\t*\t"				);
			keyTable.Add("39",	"0\t \t \t \t\0\t"				);
			// The Hungarian table is the only one of the six where "56" starts with "1" and holds
			// a letter pair.
			keyTable.Add("56",	"1\tí\tÍ\t\0\t<\t"				);
			// As in most of the tables, "53" maps to ',' in both character fields.
			keyTable.Add("53",	"0\t,\t,\t\0\t\0\t"				);
		}
		#endregion
	}
}

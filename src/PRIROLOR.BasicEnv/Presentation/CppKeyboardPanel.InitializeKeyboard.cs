/*
 * Builds the two lookup structures an on-screen keyboard panel needs for a chosen layout. keyTable
 * is filled by one layout-specific builder method. deadTables is a Hashtable of Hashtables: each
 * key is a dead-key mark, and its value maps the next typed character to the composed character.
 * InitializeKeyboard runs two separate switches over the same Keyboards value, one choosing the
 * key-table builder and one holding the dead-key data inline. Each dead-key block fills the shared
 * scratch field deadTable, registers it under its mark, and then clears the reference. Both fields
 * are reassigned on every call, so a second call with another layout drops the earlier tables, and
 * a value listed in neither switch falls back to the US International set in both.
 */
using System.Collections;
using System.Windows.Forms;

using PRIROLOR.BasicEnv;


namespace PRIROLOR.BasicEnv.Presentation
{
    public partial class CppKeyboardPanel : CppCompositeControl, IModalControl
    {
        /// <summary>
        /// Rebuilds both lookup fields for the given layout and returns nothing. No argument check
        /// is made. A Keyboards value matched by neither switch, including an integer cast to the
        /// enum that names no listed member, reaches both default branches. That gives the US
        /// International key table and the apostrophe and double-quote dead-key set. The only
        /// exception path in the shown code is Hashtable.Add rejecting a duplicate key, and within
        /// each case the keys added below are distinct.
        /// </summary>
        private void InitializeKeyboard(Keyboards keyboardType)
        {
            // A fresh Hashtable is created before dispatch, so the chosen builder starts from an
            // empty table and never sees entries left by a previous layout. The builder is handed
            // the same object the field now holds, so whatever it adds is what the panel keeps
            // afterwards. Moving this assignment below the switch would give the builders the
            // previous table instead of an empty one.
            keyTable = new Hashtable();
            // The first switch only decides which builder fills keyTable. Each case makes exactly
            // one call and then breaks, so two layouts are never merged into one table. Most cases
            // pair an enum member with the builder of the same suffix; the exceptions are noted at
            // the UK and Serbian cases.
            switch (keyboardType)
            {
                // US International is reached two ways: through this explicit case and through the
                // default at the end of the switch. Both paths run the same builder and produce
                // identical key tables.
                case Keyboards.USInternational: KeyTableUSInternational(keyTable); break;
                case Keyboards.German: KeyTableGerman(keyTable); break;
                case Keyboards.Italian: KeyTableItalian(keyTable); break;
                // The enum member UK dispatches to the builder named KeyTableUKEnglish. Only this
                // case ties the two names together, so renaming either side means updating this
                // pairing by hand.
                case Keyboards.UK: KeyTableUKEnglish(keyTable); break;
                // USEnglish and USInternational are separate members with separate builders. Only
                // USInternational serves as the fallback for unmatched values.
                case Keyboards.USEnglish: KeyTableUSEnglish(keyTable); break;
                case Keyboards.Spanish: KeyTableSpanish(keyTable); break;
                case Keyboards.French: KeyTableFrench(keyTable); break;
                // Canadian and CanadianFrench are distinct members, each with its own builder here
                // and its own case in the dead-key switch below. Each also gets a different set of
                // dead-key marks.
                case Keyboards.Canadian: KeyTableCanadian(keyTable); break;
                case Keyboards.Danish: KeyTableDanish(keyTable); break;
                case Keyboards.Portuguese: KeyTablePortuguese(keyTable); break;
                case Keyboards.Swedish: KeyTableSwedish(keyTable); break;
                case Keyboards.Czech: KeyTableCzech(keyTable); break;
                case Keyboards.Romanian: KeyTableRomanian(keyTable); break;
                case Keyboards.Russian: KeyTableRussian(keyTable); break;
                case Keyboards.Slovak: KeyTableSlovak(keyTable); break;
                case Keyboards.Slovenian: KeyTableSlovenian(keyTable); break;
                case Keyboards.BelgianFrench: KeyTableBelgianFrench(keyTable); break;
                case Keyboards.Bulgarian: KeyTableBulgarian(keyTable); break;
                case Keyboards.Dutch: KeyTableDutch(keyTable); break;
                // CanadianFrench has its own key-table builder, separate from the Canadian one at
                // the earlier case. Its dead-key case below registers a cedilla table, which
                // Canadian does not.
                case Keyboards.CanadianFrench: KeyTableCanadianFrench(keyTable); break;
                case Keyboards.Greek: KeyTableGreek(keyTable); break;
                case Keyboards.Hungarian: KeyTableHungarian(keyTable); break;
                case Keyboards.LatinAmerican: KeyTableLatinAmerican(keyTable); break;
                case Keyboards.Lithuanian: KeyTableLithuanian(keyTable); break;
                case Keyboards.Norwegian: KeyTableNorwegian(keyTable); break;
                case Keyboards.Polish214: KeyTablePolish214(keyTable); break;
                case Keyboards.PortugueseBrazilian: KeyTablePortugueseBrazilian(keyTable); break;
                // The Serbian member is routed to the builder named KeyTableSerbianLatin. The
                // dead-key switch keys its Serbian case on the same enum member, so both tables
                // for this layout come from the single Serbian value.
                case Keyboards.Serbian: KeyTableSerbianLatin(keyTable); break;
                // SpanishVariation has a builder distinct from Spanish. In the dead-key switch its
                // five marks match Spanish, but its tables are built separately.
                case Keyboards.SpanishVariation: KeyTableSpanishVariation(keyTable); break;
                case Keyboards.SwissFrench: KeyTableSwissFrench(keyTable); break;
                case Keyboards.TurkishQ: KeyTableTurkishQ(keyTable); break;
                // The member is spelled Ukranian in the enum, in the builder name and in the
                // dead-key switch below. Any rename has to touch all three places at once.
                case Keyboards.Ukranian: KeyTableUkranian(keyTable); break;
                case Keyboards.SwissGerman: KeyTableSwissGerman(keyTable); break;
                // Any value not matched above falls back to the US International builder. This
                // mirrors the default section of the dead-key switch, so an unknown value still
                // yields a matching pair of key table and dead-key set rather than a mix.
                default: KeyTableUSInternational(keyTable); break;
            }

            // deadTables is rebuilt as an outer Hashtable whose keys are single-character mark
            // strings and whose values are inner Hashtables. It is created unconditionally, even
            // for layouts that register no marks. A later lookup of an unregistered mark therefore
            // gets the Hashtable indexer's null result instead of failing on a null field.
            deadTables = new Hashtable();
            // The second switch tests the same argument again and is independent of the first, so
            // keeping the two case lists aligned is a manual duty. Each case builds one inner
            // table per mark in the same steps: new Hashtable into deadTable, letter-to-composed
            // pairs, a space entry, Add into deadTables under the mark, then deadTable set to
            // null.
            switch (keyboardType)
            {
                // German registers three marks: acute ´, grave ` and circumflex ^. Worked case:
                // deadTables["´"] returns the table built next, and looking up "e" in it returns
                // "é". A letter absent from that inner table, such as "b", gives the indexer's
                // null.
                case Keyboards.German:
                    // deadTable is a field, not a local, and here serves only as scratch space
                    // while one inner table is filled. The finished table stays reachable through
                    // its entry in deadTables after the field is cleared.
                    deadTable = new Hashtable();
                    // Hashtable compares string keys by their exact characters, so lowercase and
                    // uppercase letters each need their own entry. Adding "y" does not make "Y"
                    // compose, which is why the capital letters are listed separately below.
                    deadTable.Add("y", "ý");
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("o", "ó");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("O", "Ó");
                    // The space entry maps to a standalone mark: here "´" followed by " " gives
                    // "´". Every inner table built in this method has an entry for the space key.
                    deadTable.Add(" ", "´");
                    // Registration uses Add, which throws ArgumentException if the same mark is
                    // added twice in one call. Each case here lists each mark once. The key is the
                    // acute accent character ´, which is a different string from the apostrophe
                    // used as the acute mark in the default section, so the two never collide.
                    deadTables.Add("´", deadTable);
                    // After a case that builds tables finishes, deadTable is left null. The cases
                    // that register nothing leave the field as it was before the call.
                    deadTable = null;

                    // The grave table covers only the vowels a, e, u, i, o and their capitals. A
                    // consonant or y typed after ` finds no entry, so "`" then "y" returns null
                    // from the inner table.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    // The circumflex table has the same five vowels, each mapped to its ^ form. It
                    // is a separate Hashtable object, so editing it affects only German's ^ mark
                    // and no other mark or layout.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;
                    // The break ends German at three registered marks. C# forbids falling through
                    // from a non-empty section, so no later case's tables can be added by
                    // accident.
                    break;

                // Spanish registers five marks: tilde ~, grave `, circumflex ^, acute ´ and
                // diaeresis ¨. Several Western layouts below use the same five marks, but each
                // case builds its own copies of the inner tables rather than sharing objects.
                case Keyboards.Spanish:
                    deadTable = new Hashtable();
                    // The tilde table composes the consonant n (ñ, Ñ) as well as the vowels a and
                    // o. These three letters and their capitals are the only ones ~ combines with
                    // in this layout.
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("O", "Õ");
                    // Worked case: deadTables["~"] gives this table, and its " " entry gives "~",
                    // so the mark followed by space yields the bare tilde.
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;

                    // Spanish's grave table repeats German's vowel set. It is still a separate
                    // instance, so the two layouts can diverge without affecting each other.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    // The acute table adds y (ý, Ý) to the five vowels. This is the one letter
                    // that sets it apart from the grave table's letter set.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("y", "ý");
                    deadTable.Add("o", "ó");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    // Diaeresis composes the vowels and lowercase y. Worked case: deadTables["¨"]
                    // then "u" gives "ü", and "¨" then " " gives the bare "¨".
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;
                    break;

                // French registers four marks, ~, `, ^ and ¨, and has no acute table, so a lookup
                // for "´" in deadTables returns null. Entries here are added starting with e
                // rather than a. Hashtable keeps no insertion order, so the order of Add calls
                // never changes a lookup result.
                case Keyboards.French:
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("o", "õ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("O", "Õ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;

                    // Each letter key appears once in this table. Adding "e" a second time would
                    // make Add throw from this method rather than replace the earlier value.
                    deadTable = new Hashtable();
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("a", "à");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add("A", "À");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    // French circumflex covers the usual five vowels with capitals. "^" then "A"
                    // gives "Â".
                    deadTable = new Hashtable();
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("a", "â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    // French diaeresis includes lowercase y, so "¨" then "y" gives "ÿ". A space
                    // after ¨ gives the bare diaeresis.
                    deadTable = new Hashtable();
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("a", "ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;
                    break;

                // Canadian registers four marks: ^, ¨, ` and ~. Its circumflex table goes beyond
                // vowels to the consonants c, h, j, g, s and w plus y, each with a capital. Worked
                // case: "^" then "s" gives "ŝ", and "^" then "J" gives "Ĵ".
                case Keyboards.Canadian:
                    deadTable = new Hashtable();
                    deadTable.Add("c", "ĉ");
                    deadTable.Add("a", "â");
                    deadTable.Add("h", "ĥ");
                    deadTable.Add("j", "ĵ");
                    deadTable.Add("g", "ĝ");
                    deadTable.Add("s", "ŝ");
                    deadTable.Add("w", "ŵ");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("y", "ŷ");
                    deadTable.Add("o", "ô");
                    deadTable.Add("C", "Ĉ");
                    deadTable.Add("A", "Â");
                    deadTable.Add("H", "Ĥ");
                    deadTable.Add("J", "Ĵ");
                    deadTable.Add("G", "Ĝ");
                    deadTable.Add("S", "Ŝ");
                    deadTable.Add("W", "Ŵ");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("Y", "Ŷ");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    // This diaeresis table has entries for both y and Y, so "¨" then "Y" gives "Ÿ"
                    // in this layout.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("Y", "Ÿ");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    // The grave table is the plain five-vowel set, identical in content to the
                    // grave tables of the Western cases above, but built as its own instance.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    // Canadian's tilde table also composes u and i (ũ, ĩ and their capitals) in
                    // addition to n, a and o. Worked case: "~" then "i" gives "ĩ".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("u", "ũ");
                    deadTable.Add("i", "ĩ");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("U", "Ũ");
                    deadTable.Add("I", "Ĩ");
                    deadTable.Add("O", "Õ");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;
                    break;

                // Danish registers five marks: ´, `, ¨, ^ and ~. The letter sets match the pattern
                // used for Spanish, with acute including y and tilde including n.
                case Keyboards.Danish:
                    // The acute table lists y next to the vowels, so "´" then "Y" gives "Ý".
                    deadTable = new Hashtable();
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("y", "ý");
                    deadTable.Add("o", "ó");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    // Danish's tilde table covers n, a and o with capitals. Any other letter after
                    // ~ finds no entry.
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("O", "Õ");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;
                    break;

                // Portuguese registers the same five marks in a different order: ¨, ´, `, ~, ^.
                // The order of deadTables.Add calls has no effect on later lookups, only on which
                // block would throw first if a mark were ever repeated.
                case Keyboards.Portuguese:
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("y", "ý");
                    deadTable.Add("o", "ó");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    // Tilde composes n, a and o. Worked case: "~" then "a" gives "ã".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("O", "Õ");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;
                    break;

                // Swedish registers five marks: ´, `, ¨, ^ and ~. Each is built as a new Hashtable
                // before the previous reference is cleared.
                case Keyboards.Swedish:
                    deadTable = new Hashtable();
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("y", "ý");
                    deadTable.Add("o", "ó");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    // Swedish diaeresis includes lowercase y. "¨" then "o" gives "ö".
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("O", "Õ");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;
                    break;

                // Czech registers eleven marks, each as a separate inner table: ^, breve ˘, ring
                // °, ogonek ˛, `, dot above ˙, ´, double acute ˝, caron ˇ, cedilla ¸ and ¨.
                // Several Central European cases below repeat most of these marks with smaller
                // letter sets per table.
                case Keyboards.Czech:
                    // The circumflex table covers the five vowels. Only the vowel keys and the
                    // space key have entries, so "^" then "c" returns null here.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    // Breve composes only a and g with their capitals (ă, ğ, Ă, Ğ). "˘" followed
                    // by "e" finds no entry.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ă");
                    deadTable.Add("g", "ğ");
                    deadTable.Add("A", "Ă");
                    deadTable.Add("G", "Ğ");
                    deadTable.Add(" ", "˘");
                    deadTables.Add("˘", deadTable);
                    deadTable = null;

                    // The ring table has a and u: "°" then "u" gives "ů", and "°" then "A" gives
                    // "Å". The mark key is the degree-style ring character °.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "å");
                    deadTable.Add("u", "ů");
                    deadTable.Add("A", "Å");
                    deadTable.Add("U", "Ů");
                    deadTable.Add(" ", "°");
                    deadTables.Add("°", deadTable);
                    deadTable = null;

                    // Ogonek composes a, e, u and i with capitals. Worked case: "˛" then "e" gives
                    // "ę", and "˛" then " " gives the bare "˛".
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ą");
                    deadTable.Add("e", "ę");
                    deadTable.Add("u", "ų");
                    deadTable.Add("i", "į");
                    deadTable.Add("A", "Ą");
                    deadTable.Add("E", "Ę");
                    deadTable.Add("U", "Ų");
                    deadTable.Add("I", "Į");
                    deadTable.Add(" ", "˛");
                    deadTables.Add("˛", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("e", "ė");
                    deadTable.Add("i", "ı");
                    deadTable.Add("z", "ż");
                    deadTable.Add("E", "Ė");
                    deadTable.Add("I", "İ");
                    deadTable.Add("Z", "Ż");
                    deadTable.Add(" ", "·");
                    deadTables.Add("˙", deadTable);
                    deadTable = null;

                    // This acute table goes beyond vowels and y to the consonants n, c, s, l, r
                    // and z. With 24 letter entries plus space, it is among the largest inner
                    // tables here. Worked case: "´" then "r" gives "ŕ", and "´" then "Z" gives
                    // "Ź".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ń");
                    deadTable.Add("c", "ć");
                    deadTable.Add("y", "ý");
                    deadTable.Add("a", "á");
                    deadTable.Add("s", "ś");
                    deadTable.Add("l", "ĺ");
                    deadTable.Add("e", "é");
                    deadTable.Add("r", "ŕ");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("z", "ź");
                    deadTable.Add("o", "ó");
                    deadTable.Add("N", "Ń");
                    deadTable.Add("C", "Ć");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("A", "Á");
                    deadTable.Add("S", "Ś");
                    deadTable.Add("L", "Ĺ");
                    deadTable.Add("E", "É");
                    deadTable.Add("R", "Ŕ");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Z", "Ź");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    // Double acute composes only u and o: "˝" then "o" gives "ő", and "˝" then "U"
                    // gives "Ű".
                    deadTable = new Hashtable();
                    deadTable.Add("u", "ű");
                    deadTable.Add("o", "ő");
                    deadTable.Add("U", "Ű");
                    deadTable.Add("O", "Ő");
                    deadTable.Add(" ", "˝");
                    deadTables.Add("˝", deadTable);
                    deadTable = null;

                    // The caron table maps n, c, d, s, l, e, r, t and z, each with its capital.
                    // Worked case: "ˇ" then "c" gives "č", and "ˇ" then "D" gives "Ď".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ň");
                    deadTable.Add("c", "č");
                    deadTable.Add("d", "ď");
                    deadTable.Add("s", "š");
                    deadTable.Add("l", "ľ");
                    deadTable.Add("e", "ě");
                    deadTable.Add("r", "ř");
                    deadTable.Add("t", "ť");
                    deadTable.Add("z", "ž");
                    deadTable.Add("N", "Ň");
                    deadTable.Add("C", "Č");
                    deadTable.Add("D", "Ď");
                    deadTable.Add("S", "Š");
                    deadTable.Add("L", "Ľ");
                    deadTable.Add("E", "Ě");
                    deadTable.Add("R", "Ř");
                    deadTable.Add("T", "Ť");
                    deadTable.Add("Z", "Ž");
                    deadTable.Add(" ", "ˇ");
                    deadTables.Add("ˇ", deadTable);
                    deadTable = null;

                    // Cedilla here covers n, c, g, s, l, k, r and t with capitals. "¸" then "s"
                    // gives "ş", and "¸" then "K" gives "Ķ".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ņ");
                    deadTable.Add("c", "ç");
                    deadTable.Add("g", "ģ");
                    deadTable.Add("s", "ş");
                    deadTable.Add("l", "ļ");
                    deadTable.Add("k", "ķ");
                    deadTable.Add("r", "ŗ");
                    deadTable.Add("t", "ţ");
                    deadTable.Add("N", "Ņ");
                    deadTable.Add("C", "Ç");
                    deadTable.Add("G", "Ģ");
                    deadTable.Add("S", "Ş");
                    deadTable.Add("L", "Ļ");
                    deadTable.Add("K", "Ķ");
                    deadTable.Add("R", "Ŗ");
                    deadTable.Add("T", "Ţ");
                    deadTable.Add(" ", "¸");
                    deadTables.Add("¸", deadTable);
                    deadTable = null;

                    // Czech diaeresis has entries for both y and Y, so "¨" then "Y" gives "Ÿ",
                    // while "¨" then "e" gives "ë".
                    deadTable = new Hashtable();
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("o", "ö");
                    deadTable.Add("Y", "Ÿ");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;
                    break;

                // Slovak registers ten marks: ˇ, ^, ˘, °, ˛, ˙, ´, ˝, ¨ and ¸. There is no grave
                // table, so deadTables["`"] returns null for this layout.
                case Keyboards.Slovak:
                    // The caron table has the same nine letters as Czech's. "ˇ" then "l" gives
                    // "ľ".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ň");
                    deadTable.Add("c", "č");
                    deadTable.Add("d", "ď");
                    deadTable.Add("s", "š");
                    deadTable.Add("l", "ľ");
                    deadTable.Add("e", "ě");
                    deadTable.Add("r", "ř");
                    deadTable.Add("t", "ť");
                    deadTable.Add("z", "ž");
                    deadTable.Add("N", "Ň");
                    deadTable.Add("C", "Č");
                    deadTable.Add("D", "Ď");
                    deadTable.Add("S", "Š");
                    deadTable.Add("L", "Ľ");
                    deadTable.Add("E", "Ě");
                    deadTable.Add("R", "Ř");
                    deadTable.Add("T", "Ť");
                    deadTable.Add("Z", "Ž");
                    deadTable.Add(" ", "ˇ");
                    deadTables.Add("ˇ", deadTable);
                    deadTable = null;

                    // Circumflex here covers only a, i and o, narrower than the five-vowel tables
                    // of the Western layouts. "^" then "e" finds no entry for Slovak.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    // Breve composes only a and A. Any other letter after ˘ has no entry.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ă");
                    deadTable.Add("A", "Ă");
                    deadTable.Add(" ", "˘");
                    deadTables.Add("˘", deadTable);
                    deadTable = null;

                    // The ring table composes only u and U, unlike Czech's, which also has a.
                    deadTable = new Hashtable();
                    deadTable.Add("u", "ů");
                    deadTable.Add("U", "Ů");
                    deadTable.Add(" ", "°");
                    deadTables.Add("°", deadTable);
                    deadTable = null;

                    // Ogonek composes a and e with capitals. "˛" then "i" finds nothing here,
                    // unlike the Czech table.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ą");
                    deadTable.Add("e", "ę");
                    deadTable.Add("A", "Ą");
                    deadTable.Add("E", "Ę");
                    deadTable.Add(" ", "˛");
                    deadTables.Add("˛", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("z", "ż");
                    deadTable.Add("Z", "Ż");
                    deadTable.Add(" ", "·");
                    deadTables.Add("˙", deadTable);
                    deadTable = null;

                    // Acute uses the same 24 letters as the Czech acute table, including the
                    // consonants n, c, s, l, r and z.
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ń");
                    deadTable.Add("c", "ć");
                    deadTable.Add("y", "ý");
                    deadTable.Add("a", "á");
                    deadTable.Add("s", "ś");
                    deadTable.Add("l", "ĺ");
                    deadTable.Add("e", "é");
                    deadTable.Add("r", "ŕ");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("z", "ź");
                    deadTable.Add("o", "ó");
                    deadTable.Add("N", "Ń");
                    deadTable.Add("C", "Ć");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("A", "Á");
                    deadTable.Add("S", "Ś");
                    deadTable.Add("L", "Ĺ");
                    deadTable.Add("E", "É");
                    deadTable.Add("R", "Ŕ");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Z", "Ź");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    // Double acute composes u and o with capitals, the same as Czech.
                    deadTable = new Hashtable();
                    deadTable.Add("u", "ű");
                    deadTable.Add("o", "ő");
                    deadTable.Add("U", "Ű");
                    deadTable.Add("O", "Ő");
                    deadTable.Add(" ", "˝");
                    deadTables.Add("˝", deadTable);
                    deadTable = null;

                    // Slovak diaeresis covers a, u and o only. "¨" then "e" has no entry in this
                    // layout.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("u", "ü");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    // Cedilla composes c, s and t with capitals. "¸" then "t" gives "ţ".
                    deadTable = new Hashtable();
                    deadTable.Add("c", "ç");
                    deadTable.Add("s", "ş");
                    deadTable.Add("t", "ţ");
                    deadTable.Add("C", "Ç");
                    deadTable.Add("S", "Ş");
                    deadTable.Add("T", "Ţ");
                    deadTable.Add(" ", "¸");
                    deadTables.Add("¸", deadTable);
                    deadTable = null;
                    break;

                // Slovenian registers the same ten marks as Slovak. Its diaeresis table adds e,
                // and its cedilla table leaves out t.
                case Keyboards.Slovenian:
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ň");
                    deadTable.Add("c", "č");
                    deadTable.Add("d", "ď");
                    deadTable.Add("s", "š");
                    deadTable.Add("l", "ľ");
                    deadTable.Add("e", "ě");
                    deadTable.Add("r", "ř");
                    deadTable.Add("t", "ť");
                    deadTable.Add("z", "ž");
                    deadTable.Add("N", "Ň");
                    deadTable.Add("C", "Č");
                    deadTable.Add("D", "Ď");
                    deadTable.Add("S", "Š");
                    deadTable.Add("L", "Ľ");
                    deadTable.Add("E", "Ě");
                    deadTable.Add("R", "Ř");
                    deadTable.Add("T", "Ť");
                    deadTable.Add("Z", "Ž");
                    deadTable.Add(" ", "ˇ");
                    deadTables.Add("ˇ", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    // Breve composes only a and A, as in Slovak.
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ă");
                    deadTable.Add("A", "Ă");
                    deadTable.Add(" ", "˘");
                    deadTables.Add("˘", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("u", "ů");
                    deadTable.Add("U", "Ů");
                    deadTable.Add(" ", "°");
                    deadTables.Add("°", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ą");
                    deadTable.Add("e", "ę");
                    deadTable.Add("A", "Ą");
                    deadTable.Add("E", "Ę");
                    deadTable.Add(" ", "˛");
                    deadTables.Add("˛", deadTable);
                    deadTable = null;

                    // The dot-above table composes only z and Z. "˙" then "Z" gives "Ż", and a
                    // space after the mark gives the bare "˙".
                    deadTable = new Hashtable();
                    deadTable.Add("z", "ż");
                    deadTable.Add("Z", "Ż");
                    deadTable.Add(" ", "˙");
                    deadTables.Add("˙", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("n", "ń");
                    deadTable.Add("c", "ć");
                    deadTable.Add("y", "ý");
                    deadTable.Add("a", "á");
                    deadTable.Add("s", "ś");
                    deadTable.Add("l", "ĺ");
                    deadTable.Add("e", "é");
                    deadTable.Add("r", "ŕ");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("z", "ź");
                    deadTable.Add("o", "ó");
                    deadTable.Add("N", "Ń");
                    deadTable.Add("C", "Ć");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("A", "Á");
                    deadTable.Add("S", "Ś");
                    deadTable.Add("L", "Ĺ");
                    deadTable.Add("E", "É");
                    deadTable.Add("R", "Ŕ");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Z", "Ź");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("u", "ű");
                    deadTable.Add("o", "ő");
                    deadTable.Add("U", "Ű");
                    deadTable.Add("O", "Ő");
                    deadTable.Add(" ", "˝");
                    deadTables.Add("˝", deadTable);
                    deadTable = null;

                    // Slovenian diaeresis covers a, e, u and o with capitals. "¨" then "E" gives
                    // "Ë".
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    // Cedilla composes only c and s with capitals. "¸" then "t" finds no entry in
                    // this layout.
                    deadTable = new Hashtable();
                    deadTable.Add("c", "ç");
                    deadTable.Add("s", "ş");
                    deadTable.Add("C", "Ç");
                    deadTable.Add("S", "Ş");
                    deadTable.Add(" ", "¸");
                    deadTables.Add("¸", deadTable);
                    deadTable = null;
                    break;

                // Belgian French registers five marks: ^, ¨, ´, ` and ~. The entries start with e,
                // but Hashtable lookups do not depend on insertion order.
                case Keyboards.BelgianFrench:
                    deadTable = new Hashtable();
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("a", "â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("a", "ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    // This acute table includes y and Y alongside the vowels. "´" then "Y" gives
                    // "Ý".
                    deadTable = new Hashtable();
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("y", "ý");
                    deadTable.Add("o", "ó");
                    deadTable.Add("a", "á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("O", "Ó");
                    deadTable.Add("A", "Á");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("a", "à");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add("A", "À");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    // Tilde composes n, o and a with capitals. "~" then "N" gives "Ñ".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("o", "õ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("O", "Õ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;
                    break;

                // Dutch registers six marks: ~, ¸, ¨, ^, ´ and `. These are the five Western marks
                // plus a cedilla table.
                case Keyboards.Dutch:
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("O", "Õ");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;

                    // The cedilla table composes only c and C. Worked case: "¸" then "c" gives
                    // "ç", and "¸" then " " gives the bare "¸".
                    deadTable = new Hashtable();
                    deadTable.Add("c", "ç");
                    deadTable.Add("C", "Ç");
                    deadTable.Add(" ", "¸");
                    deadTables.Add("¸", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("y", "ý");
                    deadTable.Add("o", "ó");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;
                    break;

                // Canadian French registers five marks: ^, ¸, ¨, ` and ´. There is no tilde table,
                // so deadTables["~"] returns null for this layout.
                case Keyboards.CanadianFrench:
                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    // Cedilla composes only c and C, matching the Dutch table in content but as a
                    // separate instance.
                    deadTable = new Hashtable();
                    deadTable.Add("c", "ç");
                    deadTable.Add("C", "Ç");
                    deadTable.Add(" ", "¸");
                    deadTables.Add("¸", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("y", "ý");
                    deadTable.Add("o", "ó");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;
                    break;

                // Greek registers three marks, and every inner key is a Greek letter. A Latin
                // letter after these marks finds no entry, and the Greek letters themselves are
                // distinct strings from look-alike Latin capitals such as A or O.
                case Keyboards.Greek:
                    deadTable = new Hashtable();
                    // The combined diaeresis-and-tonos mark ΅ composes only lowercase ι and υ (ΐ,
                    // ΰ). A capital Ι after it has no entry.
                    deadTable.Add("ι", "ΐ");
                    deadTable.Add("υ", "ΰ");
                    deadTable.Add(" ", "΅");
                    deadTables.Add("΅", deadTable);
                    deadTable = null;

                    // The tonos table covers the seven vowels ω, α, η, ε, ι, υ, ο with capitals.
                    // Worked case: "΄" then "α" gives "ά", and "΄" then "Ω" gives "Ώ".
                    deadTable = new Hashtable();
                    deadTable.Add("ω", "ώ");
                    deadTable.Add("α", "ά");
                    deadTable.Add("η", "ή");
                    deadTable.Add("ε", "έ");
                    deadTable.Add("ι", "ί");
                    deadTable.Add("υ", "ύ");
                    deadTable.Add("ο", "ό");
                    deadTable.Add("Ω", "Ώ");
                    deadTable.Add("Α", "Ά");
                    deadTable.Add("Η", "Ή");
                    deadTable.Add("Ε", "Έ");
                    deadTable.Add("Ι", "Ί");
                    deadTable.Add("Υ", "Ύ");
                    deadTable.Add("Ο", "Ό");
                    deadTable.Add(" ", "΄");
                    deadTables.Add("΄", deadTable);
                    deadTable = null;

                    // This table is keyed under the same ¨ character the Latin layouts use, but it
                    // composes only Greek ι and υ with capitals. "¨" then "ι" gives "ϊ".
                    deadTable = new Hashtable();
                    deadTable.Add("ι", "ϊ");
                    deadTable.Add("υ", "ϋ");
                    deadTable.Add("Ι", "Ϊ");
                    deadTable.Add("Υ", "Ϋ");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;
                    break;

                // Hungarian registers ten marks: ˇ, ^, ˘, °, ˛, ˙, ´, ˝, ¨ and ¸. Its caron table
                // covers n, c, d, s, e, r, t and z with capitals.
                case Keyboards.Hungarian:
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ň");
                    deadTable.Add("c", "č");
                    deadTable.Add("d", "ď");
                    deadTable.Add("s", "š");
                    deadTable.Add("e", "ě");
                    deadTable.Add("r", "ř");
                    deadTable.Add("t", "ť");
                    deadTable.Add("z", "ž");
                    deadTable.Add("N", "Ň");
                    deadTable.Add("C", "Č");
                    deadTable.Add("D", "Ď");
                    deadTable.Add("S", "Š");
                    deadTable.Add("E", "Ě");
                    deadTable.Add("R", "Ř");
                    deadTable.Add("T", "Ť");
                    deadTable.Add("Z", "Ž");
                    deadTable.Add(" ", "ˇ");
                    deadTables.Add("ˇ", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ă");
                    deadTable.Add("A", "Ă");
                    deadTable.Add(" ", "˘");
                    deadTables.Add("˘", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("u", "ů");
                    deadTable.Add("U", "Ů");
                    deadTable.Add(" ", "°");
                    deadTables.Add("°", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ą");
                    deadTable.Add("e", "ę");
                    deadTable.Add("A", "Ą");
                    deadTable.Add("E", "Ę");
                    deadTable.Add(" ", "˛");
                    deadTables.Add("˛", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("z", "ż");
                    deadTable.Add("Z", "Ż");
                    deadTable.Add(" ", "˙");
                    deadTables.Add("˙", deadTable);
                    deadTable = null;

                    // Acute covers vowels, y and the consonants n, c, s, l, r and z. "´" then "o"
                    // gives "ó".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ń");
                    deadTable.Add("c", "ć");
                    deadTable.Add("y", "ý");
                    deadTable.Add("a", "á");
                    deadTable.Add("s", "ś");
                    deadTable.Add("l", "ĺ");
                    deadTable.Add("e", "é");
                    deadTable.Add("r", "ŕ");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("z", "ź");
                    deadTable.Add("o", "ó");
                    deadTable.Add("N", "Ń");
                    deadTable.Add("C", "Ć");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("A", "Á");
                    deadTable.Add("S", "Ś");
                    deadTable.Add("L", "Ĺ");
                    deadTable.Add("E", "É");
                    deadTable.Add("R", "Ŕ");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Z", "Ź");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    // Double acute composes u and o. "˝" then "u" gives "ű", and "˝" then "O"
                    // gives "Ő".
                    deadTable = new Hashtable();
                    deadTable.Add("u", "ű");
                    deadTable.Add("o", "ő");
                    deadTable.Add("U", "Ű");
                    deadTable.Add("O", "Ő");
                    deadTable.Add(" ", "˝");
                    deadTables.Add("˝", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    // Cedilla composes c, s and t with capitals, the same letter set as Slovak's.
                    deadTable = new Hashtable();
                    deadTable.Add("c", "ç");
                    deadTable.Add("s", "ş");
                    deadTable.Add("t", "ţ");
                    deadTable.Add("C", "Ç");
                    deadTable.Add("S", "Ş");
                    deadTable.Add("T", "Ţ");
                    deadTable.Add(" ", "¸");
                    deadTables.Add("¸", deadTable);
                    deadTable = null;
                    break;

                // Latin American registers four marks: ´, ¨, ^ and `. There is no tilde table, so
                // "~" has no entry in deadTables for this layout.
                case Keyboards.LatinAmerican:
                    deadTable = new Hashtable();
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("y", "ý");
                    deadTable.Add("o", "ó");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;
                    break;

                // Norwegian registers five marks: `, ´, ¨, ^ and ~. Each is its own instance.
                case Keyboards.Norwegian:
                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("y", "ý");
                    deadTable.Add("o", "ó");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    // Tilde composes n, a and o. "~" then "o" gives "õ".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("O", "Õ");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;
                    break;

                // Polish 214 registers ten marks: ˇ, ^, ˘, °, ´, ˝, ¨, ¸, ˛ and a z-dot table. Its
                // caron table covers n, c, d, s, e, r, t and z with capitals.
                case Keyboards.Polish214:
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ň");
                    deadTable.Add("c", "č");
                    deadTable.Add("d", "ď");
                    deadTable.Add("s", "š");
                    deadTable.Add("e", "ě");
                    deadTable.Add("r", "ř");
                    deadTable.Add("t", "ť");
                    deadTable.Add("z", "ž");
                    deadTable.Add("N", "Ň");
                    deadTable.Add("C", "Č");
                    deadTable.Add("D", "Ď");
                    deadTable.Add("S", "Š");
                    deadTable.Add("E", "Ě");
                    deadTable.Add("R", "Ř");
                    deadTable.Add("T", "Ť");
                    deadTable.Add("Z", "Ž");
                    deadTable.Add(" ", "ˇ");
                    deadTables.Add("ˇ", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ă");
                    deadTable.Add("A", "Ă");
                    deadTable.Add(" ", "˘");
                    deadTables.Add("˘", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("u", "ů");
                    deadTable.Add("U", "Ů");
                    deadTable.Add(" ", "°");
                    deadTables.Add("°", deadTable);
                    deadTable = null;

                    // Acute here has the same 24 letters as the Czech acute table. "´" then "n"
                    // gives "ń".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ń");
                    deadTable.Add("c", "ć");
                    deadTable.Add("y", "ý");
                    deadTable.Add("a", "á");
                    deadTable.Add("s", "ś");
                    deadTable.Add("l", "ĺ");
                    deadTable.Add("e", "é");
                    deadTable.Add("r", "ŕ");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("z", "ź");
                    deadTable.Add("o", "ó");
                    deadTable.Add("N", "Ń");
                    deadTable.Add("C", "Ć");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("A", "Á");
                    deadTable.Add("S", "Ś");
                    deadTable.Add("L", "Ĺ");
                    deadTable.Add("E", "É");
                    deadTable.Add("R", "Ŕ");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Z", "Ź");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("u", "ű");
                    deadTable.Add("o", "ő");
                    deadTable.Add("U", "Ű");
                    deadTable.Add("O", "Ő");
                    deadTable.Add(" ", "˝");
                    deadTables.Add("˝", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    // Cedilla composes c, s and t with capitals. "¸" then "C" gives "Ç".
                    deadTable = new Hashtable();
                    deadTable.Add("c", "ç");
                    deadTable.Add("s", "ş");
                    deadTable.Add("t", "ţ");
                    deadTable.Add("C", "Ç");
                    deadTable.Add("S", "Ş");
                    deadTable.Add("T", "Ţ");
                    deadTable.Add(" ", "¸");
                    deadTables.Add("¸", deadTable);
                    deadTable = null;

                    // Ogonek composes a and e with capitals. "˛" then "a" gives "ą".
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ą");
                    deadTable.Add("e", "ę");
                    deadTable.Add("A", "Ą");
                    deadTable.Add("E", "Ę");
                    deadTable.Add(" ", "˛");
                    deadTables.Add("˛", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("z", "ż");
                    deadTable.Add("Z", "Ż");
                    deadTable.Add(" ", "·");
                    deadTables.Add("·", deadTable);
                    deadTable = null;
                    break;

                // Brazilian Portuguese registers five marks: ¨, ´, `, ~ and ^. The registration
                // order differs from Portuguese, which has no effect on lookups.
                case Keyboards.PortugueseBrazilian:
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("y", "ý");
                    deadTable.Add("o", "ó");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    // Tilde composes n, a and o with capitals. "~" then "A" gives "Ã".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("O", "Õ");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;
                    break;

                // Serbian registers eleven marks: the ten used for Slovak and Slovenian plus a
                // second cedilla-style table under the low single quote ‚. Its caron table covers
                // n, c, d, s, l, e, r, t and z with capitals.
                case Keyboards.Serbian:
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ň");
                    deadTable.Add("c", "č");
                    deadTable.Add("d", "ď");
                    deadTable.Add("s", "š");
                    deadTable.Add("l", "ľ");
                    deadTable.Add("e", "ě");
                    deadTable.Add("r", "ř");
                    deadTable.Add("t", "ť");
                    deadTable.Add("z", "ž");
                    deadTable.Add("N", "Ň");
                    deadTable.Add("C", "Č");
                    deadTable.Add("D", "Ď");
                    deadTable.Add("S", "Š");
                    deadTable.Add("L", "Ľ");
                    deadTable.Add("E", "Ě");
                    deadTable.Add("R", "Ř");
                    deadTable.Add("T", "Ť");
                    deadTable.Add("Z", "Ž");
                    deadTable.Add(" ", "ˇ");
                    deadTables.Add("ˇ", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ă");
                    deadTable.Add("A", "Ă");
                    deadTable.Add(" ", "˘");
                    deadTables.Add("˘", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("u", "ů");
                    deadTable.Add("U", "Ů");
                    deadTable.Add(" ", "°");
                    deadTables.Add("°", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ą");
                    deadTable.Add("e", "ę");
                    deadTable.Add("A", "Ą");
                    deadTable.Add("E", "Ę");
                    deadTable.Add(" ", "˛");
                    deadTables.Add("˛", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("z", "ż");
                    deadTable.Add("Z", "Ż");
                    deadTable.Add(" ", "˙");
                    deadTables.Add("˙", deadTable);
                    deadTable = null;

                    // Acute covers vowels, y and the consonants n, c, s, l, r and z. "´" then "c"
                    // gives "ć".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ń");
                    deadTable.Add("c", "ć");
                    deadTable.Add("y", "ý");
                    deadTable.Add("a", "á");
                    deadTable.Add("s", "ś");
                    deadTable.Add("l", "ĺ");
                    deadTable.Add("e", "é");
                    deadTable.Add("r", "ŕ");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("z", "ź");
                    deadTable.Add("o", "ó");
                    deadTable.Add("N", "Ń");
                    deadTable.Add("C", "Ć");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("A", "Á");
                    deadTable.Add("S", "Ś");
                    deadTable.Add("L", "Ĺ");
                    deadTable.Add("E", "É");
                    deadTable.Add("R", "Ŕ");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Z", "Ź");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("u", "ű");
                    deadTable.Add("o", "ő");
                    deadTable.Add("U", "Ű");
                    deadTable.Add("O", "Ő");
                    deadTable.Add(" ", "˝");
                    deadTables.Add("˝", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    // Cedilla composes c and s with capitals. "¸" then "s" gives "ş".
                    deadTable = new Hashtable();
                    deadTable.Add("c", "ç");
                    deadTable.Add("s", "ş");
                    deadTable.Add("C", "Ç");
                    deadTable.Add("S", "Ş");
                    deadTable.Add(" ", "¸");
                    deadTables.Add("¸", deadTable);
                    deadTable = null;

                    // The same c and s entries are registered a second time under the low single
                    // quote ‚, as a separate Hashtable. Either mark followed by "s" yields "ş",
                    // and the two tables can be edited independently.
                    deadTable = new Hashtable();
                    deadTable.Add("c", "ç");
                    deadTable.Add("s", "ş");
                    deadTable.Add("C", "Ç");
                    deadTable.Add("S", "Ş");
                    deadTable.Add(" ", "‚");
                    deadTables.Add("‚", deadTable);
                    deadTable = null;
                    break;

                // Spanish Variation registers five marks: ¨, ~, `, ´ and ^. The marks match
                // Spanish, but every table is a separate instance.
                case Keyboards.SpanishVariation:
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    // Tilde composes n, a and o with capitals. "~" then "n" gives "ñ".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("O", "Õ");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("y", "ý");
                    deadTable.Add("o", "ó");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;
                    break;

                // Swiss French registers five marks: ´, ^, `, ~ and ¨. The acute table lists y and
                // Y first, which does not affect lookups.
                case Keyboards.SwissFrench:
                    deadTable = new Hashtable();
                    deadTable.Add("y", "ý");
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("o", "ó");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    // Tilde composes n, a and o. "~" then "O" gives "Õ".
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("O", "Õ");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "\"");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;
                    break;

                // Turkish Q registers five marks: ^, ¨, ~, ´ and `. Besides the usual vowels, its
                // tables carry entries for the Turkish dotted capital İ and, in most tables, the
                // dotless ı.
                case Keyboards.TurkishQ:
                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("i", "î");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    // The dotted capital İ is a different string from the Latin I, so it needs its
                    // own key. Here it composes to Î, the same result as I.
                    deadTable.Add("İ", "Î");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("i", "ï");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    // The dotless ı has its own key and maps to ï, the same result as i. Both
                    // forms of the letter therefore give the same diaeresis character.
                    deadTable.Add("ı", "ï");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("İ", "Ï");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("O", "Õ");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;

                    // Acute covers a, i, e, u, o, the dotless ı and the dotted İ with capitals.
                    // "´" then "ı" gives "í", and "´" then "İ" gives "Í".
                    deadTable = new Hashtable();
                    deadTable.Add("a", "á");
                    deadTable.Add("i", "í");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("ı", "í");
                    deadTable.Add("o", "ó");
                    deadTable.Add("A", "Á");
                    deadTable.Add("İ", "Í");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    // Grave follows the same pattern as acute, including ı and İ. "`" then "ı"
                    // gives "ì".
                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("i", "ì");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("ı", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("İ", "Ì");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;
                    break;

                // Swiss German registers five marks: ´, ^, `, ~ and ¨. The letter sets match Swiss
                // French's tables, but each is built again here as its own instance.
                case Keyboards.SwissGerman:
                    deadTable = new Hashtable();
                    deadTable.Add("y", "ý");
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("o", "ó");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("O", "Ó");
                    deadTable.Add(" ", "´");
                    deadTables.Add("´", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("O", "Õ");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;

                    // Swiss German diaeresis includes lowercase y. A space after ¨ gives the bare
                    // "¨".
                    deadTable = new Hashtable();
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    deadTable.Add(" ", "¨");
                    deadTables.Add("¨", deadTable);
                    deadTable = null;
                    break;

                // These five layouts register no marks. The break leaves deadTables as the empty
                // Hashtable created before the switch, and leaves deadTable unchanged, so every
                // mark lookup for these layouts returns null.
                case Keyboards.Italian:
                case Keyboards.UK:
                case Keyboards.USEnglish:
                case Keyboards.Russian:
                case Keyboards.Romanian:
                    break;

                // US International, Bulgarian, Ukranian and Lithuanian share one section with
                // default, so they receive identical dead-key sets. Any value listed in no other
                // case also lands here. Combined with the first switch's default, an unlisted
                // value gets both the US International key table and these five marks: ^, ', ", `
                // and ~.
                case Keyboards.USInternational:
                case Keyboards.Bulgarian:
                case Keyboards.Ukranian:
                case Keyboards.Lithuanian:
                default:
                    // Circumflex covers the five vowels with capitals. "^" then "u" gives "û".
                    deadTable = new Hashtable();
                    deadTable.Add("a", "â");
                    deadTable.Add("e", "ê");
                    deadTable.Add("u", "û");
                    deadTable.Add("i", "î");
                    deadTable.Add("o", "ô");
                    deadTable.Add("A", "Â");
                    deadTable.Add("E", "Ê");
                    deadTable.Add("U", "Û");
                    deadTable.Add("I", "Î");
                    deadTable.Add("O", "Ô");
                    deadTable.Add(" ", "^");
                    deadTables.Add("^", deadTable);
                    deadTable = null;

                    // The acute table here is registered under the apostrophe rather than ´, and
                    // it also maps c to ç. Worked case: "'" then "c" gives "ç", and "'" then "E"
                    // gives "É".
                    deadTable = new Hashtable();
                    deadTable.Add("c", "ç");
                    deadTable.Add("a", "á");
                    deadTable.Add("e", "é");
                    deadTable.Add("u", "ú");
                    deadTable.Add("i", "í");
                    deadTable.Add("y", "ý");
                    deadTable.Add("o", "ó");
                    deadTable.Add("C", "Ç");
                    deadTable.Add("A", "Á");
                    deadTable.Add("E", "É");
                    deadTable.Add("U", "Ú");
                    deadTable.Add("I", "Í");
                    deadTable.Add("Y", "Ý");
                    deadTable.Add("O", "Ó");
                    // A space after the apostrophe mark gives a plain "'". This entry is the only
                    // one in this table whose result is not an accented letter.
                    deadTable.Add(" ", "'");
                    deadTables.Add("'", deadTable);
                    deadTable = null;

                    // Diaeresis is registered under the double quote character rather than ¨. "\""
                    // then "i" gives "ï".
                    deadTable = new Hashtable();
                    deadTable.Add("a", "ä");
                    deadTable.Add("e", "ë");
                    deadTable.Add("u", "ü");
                    deadTable.Add("i", "ï");
                    deadTable.Add("y", "ÿ");
                    deadTable.Add("o", "ö");
                    deadTable.Add("A", "Ä");
                    deadTable.Add("E", "Ë");
                    deadTable.Add("U", "Ü");
                    deadTable.Add("I", "Ï");
                    deadTable.Add("O", "Ö");
                    // The space entry returns the double quote itself, matching the key it is
                    // registered under.
                    deadTable.Add(" ", "\"");
                    deadTables.Add("\"", deadTable);
                    deadTable = null;

                    // The grave table is the plain five-vowel set. "`" then "a" gives "à".
                    deadTable = new Hashtable();
                    deadTable.Add("a", "à");
                    deadTable.Add("e", "è");
                    deadTable.Add("u", "ù");
                    deadTable.Add("i", "ì");
                    deadTable.Add("o", "ò");
                    deadTable.Add("A", "À");
                    deadTable.Add("E", "È");
                    deadTable.Add("U", "Ù");
                    deadTable.Add("I", "Ì");
                    deadTable.Add("O", "Ò");
                    deadTable.Add(" ", "`");
                    deadTables.Add("`", deadTable);
                    deadTable = null;

                    // Tilde composes n, a and o with capitals. This is the last table added in
                    // this section.
                    deadTable = new Hashtable();
                    deadTable.Add("n", "ñ");
                    deadTable.Add("a", "ã");
                    deadTable.Add("o", "õ");
                    deadTable.Add("N", "Ñ");
                    deadTable.Add("A", "Ã");
                    deadTable.Add("O", "Õ");
                    deadTable.Add(" ", "~");
                    deadTables.Add("~", deadTable);
                    deadTable = null;
                    // This break ends the default section. For every layout that builds tables,
                    // deadTable is null when the method returns, and deadTables holds only the
                    // marks added in the matching case.
                    break;
            }


        }
    }
}

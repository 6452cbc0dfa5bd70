/*
 * Defines one fixed-value class per sensor name, each implementing IMicCorrections. Each class
 * holds a 16-entry uint correction table, two filter values, an overload limit and a 2-by-4 table
 * of under-range limits. All values come from instance field initializers, and nothing in these
 * classes assigns them afterwards, so every new instance starts with the same numbers. MicCorr
 * reinterprets a stored uint as an int, so entries above int.MaxValue come back negative, and
 * Length() gives the exclusive bound for the index. Many classes repeat the same values as
 * separate copies rather than sharing them, so editing one class leaves its look-alikes unchanged.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Uses filter values 824 and 439 and overload limit 256. Several table entries exceed
    /// int.MaxValue, so MicCorr returns negative numbers for those indices.
    /// </summary>
    class MicCorr4193WindscreenFreeField : IMicCorrections
    {
        /// <summary>
        /// Stored as uint so that values such as 4287992247 fit in the initializer. The trailing
        /// comma adds no element, so Length() is 16, as it is for every table in this file.
        /// </summary>
        uint[] micCorrections =
        {2570639, 0, 1623892, 2727982, 4287992247, 4849747, 4292961457, 5597622, 
         0, 4290773394, 4194337, 0, 4194175, 324340, 395567, 3474519,};
        /// <summary>
        /// False in every class in this file except the two 4197 classes.
        /// </summary>
        private bool prIHFCalEnable = false;

        /// <summary>
        /// Returned unchanged by HPFnormal. Every class here uses 824 except the two 4197 classes,
        /// which use 1647.
        /// </summary>
        int normal = 824;
        /// <summary>
        /// Returned by HPFextended. Here it differs from normal, whereas the 4950 and 4952 classes
        /// use 824 for both.
        /// </summary>
        int extended = 439;
        /// <summary>
        /// Returned by OverloadLimit without scaling. Classes in this file use 256, 2997353,
        /// 4619072 or 5696082.
        /// </summary>
        int overloadLimit = 256;

        /// <summary>
        /// Two rows of four shorts, read as [row, column]. The rows match except in the third
        /// column: -9470 in row 0 and -8970 in row 1.
        /// </summary>
        short[,] underRangeLimits =
        {
            { -9750, -9890, -9470, -9890 },
            { -9750, -9890, -8970, -9890 }
        };

        /// <summary>
        /// Returns 16, the exclusive upper bound for the index passed to MicCorr.
        /// </summary>
        public int Length() { return micCorrections.Length; }
        /// <summary>
        /// In the default unchecked context the cast keeps the bits. For example, index 4 holds
        /// 4287992247, which becomes 4287992247 - 4294967296 = -6975049, while values up to
        /// int.MaxValue pass through unchanged. An index outside 0..15 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        /// <summary>
        /// Exposes a field that nothing assigns after construction, so the value stays the same for
        /// the instance's lifetime.
        /// </summary>
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        /// <summary>
        /// Returns the field's own array, not a copy, so a caller that writes into it changes what
        /// every later read on this instance sees.
        /// </summary>
        public short[,] UnderrangeLimits { get { return underRangeLimits;} }
    }

    /// <summary>
    /// Same filter values, overload limit and under-range limits as MicCorr4193WindscreenFreeField,
    /// kept as a separate copy; only the correction table differs.
    /// </summary>
    class MicCorr4193WindscreenDiffuseField : IMicCorrections
    {
        /// <summary>
        /// Begins 4194304, 0, 0, where the free-field table has other values. MicCorr(4) turns
        /// 4289289242 into 4289289242 - 4294967296 = -5678054.
        /// </summary>
        uint[] micCorrections =
        {4194304, 0, 0, 2220739, 4289289242, 3947917, 4292937601, 5620747, 
         0, 4290773274, 4194457, 0, 4194175, 511710, 422415, 4224495,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 439;
        int overloadLimit = 256;

        short[,] underRangeLimits =
        {
            { -9750, -9890, -9470, -9890 },
            { -9750, -9890, -8970, -9890 }
        };

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// One of the two classes here with PrIHFCalEnable true. It also sets both filter values to
    /// 1647 and puts -5000 in all eight under-range cells.
    /// </summary>
    class MicCorr4197Intensity : IMicCorrections
    {
        /// <summary>
        /// MicCorr(5) returns 4293739858 - 4294967296 = -1227438, the negative of index 2's
        /// 1227438. The 8388607 at index 10 passes through unchanged.
        /// </summary>
        uint[] micCorrections = 
        {2990210, 0, 1227438, 0, 4194304, 4293739858, 0, 0,
         2388909, 4288774829, 8388607, 4293380781, 2512038, 0, 0, 4194304,};
        bool prIHFCalEnable = true;

        /// <summary>
        /// 1647 for both filter values; only the two 4197 classes use a value other than 824 for
        /// HPFnormal.
        /// </summary>
        int normal = 1647;
        int extended = 1647;
        /// <summary>
        /// 2997353 is the same limit the four 4952 classes use, far above the 256 of the 4193 and
        /// 4950 classes.
        /// </summary>
        int overloadLimit = 2997353;

        short[,] underRangeLimits =
        {
            { -5000, -5000, -5000, -5000 },
            { -5000, -5000, -5000, -5000 }
        };

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Shares every scalar and the under-range table with MicCorr4197Intensity. Its correction
    /// table matches that class only at indices 1 through 5.
    /// </summary>
    class MicCorr4197WindscreenIntensity : IMicCorrections
    {
        /// <summary>
        /// Index 15 holds 8388607 where MicCorr4197Intensity holds 4194304. MicCorr(9) turns
        /// 4286578688 into 4286578688 - 4294967296 = -8388608.
        /// </summary>
        uint[] micCorrections = 
        {2975389, 0, 1227438, 0, 4194304, 4293739858, 4294497137, 1358172, 
         3155072, 4286578688, 5984507, 4293636935, 4653247, 1889772, 4290097215, 8388607 ,};
        bool prIHFCalEnable = true;

        int normal = 1647;
        int extended = 1647;
        int overloadLimit = 2997353;

        short[,] underRangeLimits =
        {
            { -5000, -5000, -5000, -5000 },
            { -5000, -5000, -5000, -5000 }
        };

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Uses 824 for both filter values and 256 for the overload limit. Its under-range rows differ
    /// only in the third column, -9390 versus -9250.
    /// </summary>
    class MicCorr4950FreeField : IMicCorrections
    {
        /// <summary>
        /// Entries 6 and 7 exceed int.MaxValue, so MicCorr(6) returns 4294889034 - 4294967296 =
        /// -78262.
        /// </summary>
        uint[] micCorrections =
        {4194304, 0, 0, 483138, 320842, 3631518, 4294889034, 4294804364, 
         0, 0, 4194304, 0, 0, 0, 4294001814, 5159786,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 824;
        int overloadLimit = 256;

        short[,] underRangeLimits =
        {
            { -9740, -9870, -9390, -9880 },
            { -9740, -9870, -9250, -9880 }
        };

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Identical to MicCorr4950FreeField in every scalar and in the under-range table. Its
    /// correction table differs only at indices 3 to 7, 14 and 15.
    /// </summary>
    class MicCorr4950DiffuseField : IMicCorrections
    {
        uint[] micCorrections =
        {4194304, 0, 0, 603617, 321152, 4208315, 4294919785, 4294076027,
         0, 0, 4194304, 0, 0, 0, 4292016834, 7144766,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 824;
        int overloadLimit = 256;

        short[,] underRangeLimits =
        {
            { -9740, -9870, -9390, -9880 },
            { -9740, -9870, -9250, -9880 }
        };

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Same scalars and under-range table as the other 4950 classes. Indices 1, 2, 4 and 6 hold
    /// values above int.MaxValue, so all four come back negative from MicCorr.
    /// </summary>
    class MicCorr4950WindscreenFreeField : IMicCorrections
    {
        uint[] micCorrections = 
        {3647221, 4294031520, 4292818519, 2936464, 4288299674, 4112063, 4292087260, 6680534,
         0, 0, 4194304, 0, 0, 1237201, 1750024, 5666970,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 824;
        int overloadLimit = 256;

        short[,] underRangeLimits =
        {
            { -9740, -9870, -9390, -9880 },
            { -9740, -9870, -9250, -9880 }
        };

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Same scalars and limits as the other 4950 classes, with values above int.MaxValue at the
    /// same indices 1, 2, 4 and 6 as the windscreen free-field table.
    /// </summary>
    class MicCorr4950WindscreenDiffuseField : IMicCorrections
    {
        /// <summary>
        /// MicCorr(1) returns 4294373999 - 4294967296 = -593297.
        /// </summary>
        uint[] micCorrections =
        {7345561, 4294373999, 4292042058, 2913721, 4288491079, 4262625, 4292237957, 6156834, 
         0, 0, 4194304, 0, 0, 3314, 246219, 4573924,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 824;
        int overloadLimit = 256;

        short[,] underRangeLimits =
        {
            { -9740, -9870, -9390, -9880 },
            { -9740, -9870, -9250, -9880 }
        };

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Uses 824 for both filter values, like the 4950 classes, but the larger overload limit
    /// 2997353. Its under-range rows differ only in the third column, -9080 versus -9030.
    /// </summary>
    class MicCorr4952Deg0FreeField : IMicCorrections
    {
        /// <summary>
        /// All four 4952 tables hold 4194304 at index 5 and 8388607 at index 15. With no trailing
        /// comma the count is still 16.
        /// </summary>
        uint[] micCorrections =
        {2580268, 4293163130, 4292921554, 2431540, 4288640513, 4194304, 4292702267, 6164483, 
         0, 0, 4194304, 0, 0, 3961086, 542286, 8388607};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 824;
        int overloadLimit = 2997353;

        short[,] underRangeLimits =
        {
            { -9510, -9670, -9080, -9670 },
            { -9510, -9670, -9030, -9670 }
        };

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Matches MicCorr4952Deg0FreeField in every scalar and limit; only the correction table
    /// differs.
    /// </summary>
    class MicCorr4952Deg0DiffuseField : IMicCorrections
    {
        /// <summary>
        /// MicCorr(1) returns 4293435455 - 4294967296 = -1531841.
        /// </summary>
        uint[] micCorrections =
        {3307861, 4293435455, 4293964651, 1970379, 4289388471, 4194304, 4293668027, 4646171, 
         0, 0, 4194304, 0, 0, 4278541, 4294641051, 8388607};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 824;
        int overloadLimit = 2997353;

        short[,] underRangeLimits =
        {
            { -9510, -9670, -9080, -9670 },
            { -9510, -9670, -9030, -9670 }
        };

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Same scalars and limits as the other 4952 classes. MicCorr(14) returns 4294778760 -
    /// 4294967296 = -188536.
    /// </summary>
    class MicCorr4952Deg90FreeField : IMicCorrections
    {
        uint[] micCorrections =
        {3066940, 4292966428, 4293870386, 2375538, 4289590806, 4194304, 4292480317, 5247829, 
         0, 0, 4194304, 0, 0, 3778947, 4294778760, 8388607};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 824;
        int overloadLimit = 2997353;

        short[,] underRangeLimits =
        {
            { -9510, -9670, -9080, -9670 },
            { -9510, -9670, -9030, -9670 }
        };

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Holds exactly the same table, scalars and limits as MicCorr4952Deg0DiffuseField, so both
    /// return equal results for every member; editing one does not change the other.
    /// </summary>
    class MicCorr4952Deg90DiffuseField : IMicCorrections
    {
        uint[] micCorrections =
        {3307861, 4293435455, 4293964651, 1970379, 4289388471, 4194304, 4293668027, 4646171, 
         0, 0, 4194304, 0, 0, 4278541, 4294641051, 8388607};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 824;
        int overloadLimit = 2997353;

        short[,] underRangeLimits =
        {
            { -9510, -9670, -9080, -9670 },
            { -9510, -9670, -9030, -9670 }
        };

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// First of the classes named like AccelerometerType members. Its table has 4194304 at indices
    /// 0, 5, 10 and 15 and zero everywhere else, so MicCorr never returns a negative value here.
    /// HPFextended is 275 and OverloadLimit is 5696082.
    /// </summary>
    class MicCorr4397A : IMicCorrections
    {
        uint[] micCorrections =
        {4194304, 0, 0, 0, 0, 4194304, 0, 0, 
         0, 0, 4194304, 0, 0, 0, 0, 4194304,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 275;
        int overloadLimit = 5696082;

        /// <summary>
        /// Every cell is short.MinValue (-32768), so no short value can be less than any of these
        /// limits.
        /// </summary>
        short[,] underRangeLimits =
        {
			{-32768, -32768, -32768, -32768,},
			{-32768, -32768, -32768, -32768,}
		};

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Holds the same values as MicCorr4397A in every member; only the type differs.
    /// </summary>
    class MicCorr4513 : IMicCorrections
    {
        /// <summary>
        /// MicCorr(i) returns 4194304 for i in {0, 5, 10, 15} and 0 for every other index from 0 to
        /// 15.
        /// </summary>
        uint[] micCorrections =
        {4194304, 0, 0, 0, 0, 4194304, 0, 0, 
         0, 0, 4194304, 0, 0, 0, 0, 4194304,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 275;
        int overloadLimit = 5696082;

        short[,] underRangeLimits =
        {
            { -32768, -32768, -32768, -32768 },
            { -32768, -32768, -32768, -32768 }
        };

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Same table, filter values, overload limit and under-range limits as MicCorr4513.
    /// </summary>
    class MicCorr4513_001 : IMicCorrections
    {
        uint[] micCorrections =
        {4194304, 0, 0, 0, 0, 4194304, 0, 0, 
         0, 0, 4194304, 0, 0, 0, 0, 4194304,};
        bool prIHFCalEnable = false;
        
        int normal = 824;
        int extended = 275;
        int overloadLimit = 5696082;

        short[,] underRangeLimits =
		{
			{-32768, -32768, -32768, -32768,},
			{-32768, -32768, -32768, -32768,}
		};
        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Also identical to MicCorr4513 in every returned value, so the three 4513 classes cannot be
    /// told apart through IMicCorrections.
    /// </summary>
    class MicCorr4513_002 : IMicCorrections
    {
        uint[] micCorrections =
        {4194304, 0, 0, 0, 0, 4194304, 0, 0, 
         0, 0, 4194304, 0, 0, 0, 0, 4194304,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 275;
        int overloadLimit = 5696082;

        short[,] underRangeLimits =
        {
			{-32768, -32768, -32768, -32768,},
			{-32768, -32768, -32768, -32768,}
		};

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Same values as MicCorr4513: HPFextended 275, OverloadLimit 5696082 and all under-range cells
    /// at short.MinValue.
    /// </summary>
    class MicCorr4514 : IMicCorrections
    {
        uint[] micCorrections =
        {4194304, 0, 0, 0, 0, 4194304, 0, 0, 
         0, 0, 4194304, 0, 0, 0, 0, 4194304,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 275;
        int overloadLimit = 5696082;

        short[,] underRangeLimits =
        {
			{-32768, -32768, -32768, -32768,},
			{-32768, -32768, -32768, -32768,}
		};

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Identical in every returned value to MicCorr4514.
    /// </summary>
    class MicCorr4514_001 : IMicCorrections
    {
        uint[] micCorrections =
        {4194304, 0, 0, 0, 0, 4194304, 0, 0, 
         0, 0, 4194304, 0, 0, 0, 0, 4194304,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 275;
        int overloadLimit = 5696082;

        short[,] underRangeLimits =
		{
			{-32768, -32768, -32768, -32768,},
			{-32768, -32768, -32768, -32768,}
		};

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Identical in every returned value to MicCorr4514 and MicCorr4514_001.
    /// </summary>
    class MicCorr4514_002 : IMicCorrections
    {
        uint[] micCorrections =
        {4194304, 0, 0, 0, 0, 4194304, 0, 0, 
         0, 0, 4194304, 0, 0, 0, 0, 4194304,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 275;
        int overloadLimit = 5696082;

        short[,] underRangeLimits =
        {
			{-32768, -32768, -32768, -32768,},
			{-32768, -32768, -32768, -32768,}
		};

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Same table, filter values and under-range cells as MicCorr4513, but OverloadLimit is 4619072
    /// instead of 5696082.
    /// </summary>
    class MicCorr6233C10 : IMicCorrections
    {
        uint[] micCorrections =
        {4194304, 0, 0, 0, 0, 4194304, 0, 0, 
         0, 0, 4194304, 0, 0, 0, 0, 4194304,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 275;
        /// <summary>
        /// 4619072 is shared only with MicCorr8324.
        /// </summary>
        int overloadLimit = 4619072;

        short[,] underRangeLimits =
		{
			{-32768, -32768, -32768, -32768,},
			{-32768, -32768, -32768, -32768,}
		};

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Identical in every returned value to MicCorr6233C10.
    /// </summary>
    class MicCorr8324 : IMicCorrections
    {
        uint[] micCorrections =
        {4194304, 0, 0, 0, 0, 4194304, 0, 0, 
         0, 0, 4194304, 0, 0, 0, 0, 4194304,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 275;
        int overloadLimit = 4619072;

        short[,] underRangeLimits =
        {
			{-32768, -32768, -32768, -32768,},
			{-32768, -32768, -32768, -32768,}
		};

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }

    /// <summary>
    /// Same table, normal filter value and overload limit as MicCorr4513, but HPFextended is 137,
    /// the smallest extended value in this file.
    /// </summary>
    class MicCorr8341 : IMicCorrections
    {
        uint[] micCorrections =
        {4194304, 0, 0, 0, 0, 4194304, 0, 0, 
         0, 0, 4194304, 0, 0, 0, 0, 4194304,};
        bool prIHFCalEnable = false;

        int normal = 824;
        int extended = 137;
        int overloadLimit = 5696082;

        short[,] underRangeLimits =
        {
			{-32768, -32768, -32768, -32768,},
			{-32768, -32768, -32768, -32768,}
		};

        public int Length() { return micCorrections.Length; }
        public int MicCorr(int i) { return (int)micCorrections[i]; }
        public bool PrIHFCalEnable { get { return prIHFCalEnable; } }
        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public int OverloadLimit { get { return overloadLimit; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }
}

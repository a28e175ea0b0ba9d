namespace SharedTypes
{
    /// <summary>
    /// The rules for what players write into a clan: its full name, its short name (the tag shown before the members'
    /// names) and its message of the day. Names take Latin and Cyrillic letters, digits, spaces and - _ . ; the
    /// message also takes punctuation, but not the characters that the text markup reads ([ ] { } &lt; &gt; % and |).
    /// Lengths are the coefficients clan_fullNameSymbolsMin/MaxCount, clan_shortNameSymbolsMin/MaxCount and
    /// clan_maxLengthMsgOfTheDay (the defaults of BaseCoefficients before the session has them).
    /// </summary>
    public static class CheckClanSymbols
    {
        private const int DefaultFullNameMin = 3;
        private const int DefaultFullNameMax = 18;
        private const int DefaultShortNameMin = 2;
        private const int DefaultShortNameMax = 5;
        private const int DefaultMsgOfTheDayMax = 600;

        private const string NameSymbols = " -_.";
        private const string MarkupSymbols = "[]{}<>%|";

        /// <summary>
        /// Whether the symbol may be typed into a clan name (isMessage false) or a message of the day (isMessage true).
        /// </summary>
        public static bool checkChar(char symbol, bool isMessage)
        {
            if (char.IsControl(symbol))
            {
                return false;
            }
            if (char.IsDigit(symbol) && symbol <= '9')
            {
                return true;
            }
            if (char.IsLetter(symbol))
            {
                // Latin (with its accented letters) and Cyrillic: the letters the game's fonts have
                return symbol < '\u0250' || (symbol >= '\u0400' && symbol <= '\u04FF');
            }
            if (isMessage)
            {
                if (MarkupSymbols.IndexOf(symbol) >= 0)
                {
                    return false;
                }
                return char.IsWhiteSpace(symbol) || char.IsPunctuation(symbol) || char.IsSymbol(symbol);
            }
            return NameSymbols.IndexOf(symbol) >= 0;
        }

        /// <summary>
        /// Whether the names of a clan are good: each of the allowed symbols, not blank, and of the allowed length. A new
        /// clan needs both names; when a clan is edited an empty name means the name is not changed.
        /// </summary>
        public static bool checkClanNames(string fullName, string shortName, bool isNew)
        {
            int fullMin = DefaultFullNameMin, fullMax = DefaultFullNameMax;
            int shortMin = DefaultShortNameMin, shortMax = DefaultShortNameMax;
            Logic.BaseCoefficients coefficients = _coefficients();
            if (coefficients != null)
            {
                fullMin = coefficients.clan_fullNameSymbolsMinCount;
                fullMax = coefficients.clan_fullNameSymbolsMaxCount;
                shortMin = coefficients.clan_shortNameSymbolsMinCount;
                shortMax = coefficients.clan_shortNameSymbolsMaxCount;
            }

            bool fullEmpty = string.IsNullOrEmpty(fullName);
            bool shortEmpty = string.IsNullOrEmpty(shortName);
            if (isNew && (fullEmpty || shortEmpty))
            {
                return false;
            }
            if (!isNew && fullEmpty && shortEmpty)
            {
                return false;
            }
            return (fullEmpty || _checkName(fullName, fullMin, fullMax))
                && (shortEmpty || _checkName(shortName, shortMin, shortMax));
        }

        /// <summary>
        /// Whether the message of the day is good: of the allowed symbols and not longer than the limit (an empty
        /// message clears it).
        /// </summary>
        public static bool checkMsgOfTheDay(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return true;
            }
            int max = DefaultMsgOfTheDayMax;
            Logic.BaseCoefficients coefficients = _coefficients();
            if (coefficients != null)
            {
                max = coefficients.clan_maxLengthMsgOfTheDay;
            }
            if (message.Length > max)
            {
                return false;
            }
            foreach (char symbol in message)
            {
                if (!checkChar(symbol, true) && symbol != '\n')
                {
                    return false;
                }
            }
            return true;
        }

        private static bool _checkName(string name, int minLength, int maxLength)
        {
            if (name.Length < minLength || name.Length > maxLength || name.Trim().Length == 0)
            {
                return false;
            }
            foreach (char symbol in name)
            {
                if (!checkChar(symbol, false))
                {
                    return false;
                }
            }
            return true;
        }

        private static Logic.BaseCoefficients _coefficients()
        {
            Logic.LogicSession session = GameCore.getSession();
            return session == null ? null : session.baseCoefficients;
        }
    }
}

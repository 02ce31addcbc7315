namespace TelleRen.Aspects
{
    using System;
    using System.Text;

    /// <summary>
    /// Builds short pronounceable references such as "kaxe492" that users can quote back when
    /// reporting a problem.
    /// </summary>
    public static class IdGenerator
    {
        /// <summary>
        /// The random number generator
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>
        /// Generates a memorable alphanumeric ID.
        /// </summary>
        /// <param name="length">
        /// The length.
        /// </param>
        /// <param name="numNumbers">
        /// The num numbers.
        /// </param>
        /// <returns>
        /// The generated ID
        /// </returns>
        public static string Generate(int length = 8, int numNumbers = 3)
        {
            var consonants = new[] 
            { 
                'B', 'C', 'D', 'F', 'G', 'H', 'J', 'K', 'L', 
                'M', 'N', 'P', 'Q', 'R', 'S', 'T', 'V', 'W', 'X', 'Y', 'Z'
            };

            var vowels = new[] { 'A', 'E', 'I', 'O', 'U' };

            var sb = new StringBuilder();
            var vowelTurn = false;

            // Letters come first and alternate consonant then vowel starting with a consonant; the
            // last numNumbers positions are digits. With the defaults 8 and 3 that gives five
            // letters then three digits.
            // Random is not thread-safe, and the aspects generate ids on parallel requests.
            lock (Random)
            {
                for (var i = 0; i < length; i++)
                {
                    if (i < (length - numNumbers))
                    {
                        if (!vowelTurn)
                        {
                            sb.Append(consonants[Random.Next(consonants.Length)].ToString(System.Globalization.CultureInfo.InvariantCulture).ToLower());
                            vowelTurn = true;
                        }
                        else
                        {
                            sb.Append(vowels[Random.Next(vowels.Length)].ToString(System.Globalization.CultureInfo.InvariantCulture).ToLower());
                            vowelTurn = false;
                        }
                    }
                    else
                    {
                        // The upper bound of Next is exclusive, so each digit is 0 to 9.
                        sb.Append(Random.Next(0, 10));
                    }
                }
            }

            return sb.ToString();
        }
    }
}

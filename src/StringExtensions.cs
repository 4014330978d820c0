namespace Others.Extension
{
    public static class StringExtensions
    {
        /// <summary>
        /// Lower-cases text, handing back the same string, with no new one made, when it has no
        /// upper-case letter.
        /// </summary>
        public static string ToLowerMemOpti(this string text)
        {
            foreach (char c in text)
            {
                if (char.IsUpper(c))
                    return text.ToLowerInvariant();
            }
            return text;
        }
    }
}

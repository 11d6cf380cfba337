namespace GarraRex.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Cuts the text to at most <paramref name="length"/> characters; null stays null.
        /// </summary>
        public static string LimitLength(this string value, int length)
        {
            return value == null || value.Length <= length ? value : value.Substring(0, length);
        }
    }
}

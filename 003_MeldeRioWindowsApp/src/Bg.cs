using System.Text;

namespace MeldeRio.Windows.App
{
    /// <summary>
    /// A table of encoded entries, in the form of pelbera.byw. Its data is not in the source, so
    /// its entry has a length of zero and holds no text.
    /// </summary>
    internal static class Bg
    {
        internal static byte[] data = [];
        internal static string[] cache = new string[1];

        public static string Eg() => cache[0] ?? Decode(0, 0, 0);

        private static string Decode(int index, int offset, int length)
        {
            string value = Encoding.UTF8.GetString(data, offset, length);
            cache[index] = value;
            return value;
        }
    }
}

using System.Text;

namespace pelbera.Resources
{
    /// <summary>
    /// A second table of encoded entries, in the form of pelbera.byw. Its data is not in the source,
    /// so every entry has a length of zero and holds no text.
    /// </summary>
    internal static class st
    {
        internal static byte[] data = [];
        internal static string[] cache = new string[7];

        public static string aNE() => cache[0] ?? Decode(0, 0, 0);
        public static string aQ() => cache[1] ?? Decode(1, 0, 0);
        public static string yA() => cache[2] ?? Decode(2, 0, 0);
        public static string bB() => cache[3] ?? Decode(3, 0, 0);
        public static string ya() => cache[4] ?? Decode(4, 0, 0);
        public static string bm() => cache[5] ?? Decode(5, 0, 0);
        public static string yB() => cache[6] ?? Decode(6, 0, 0);

        private static string Decode(int index, int offset, int length)
        {
            string value = Encoding.UTF8.GetString(data, offset, length);
            cache[index] = value;
            return value;
        }
    }
}

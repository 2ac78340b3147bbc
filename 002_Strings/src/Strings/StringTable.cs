/*
 * Keeps the program's literal strings in one encoded byte array and decodes each string on first
 * use. The static constructor restores the whole array in place, and each accessor then reads a
 * fixed UTF-8 slice of it by offset and count. The result is cached in that accessor's slot of
 * DecodedStrings. The slices follow each other with no gaps: each offset plus count is the next
 * offset, and the last one ends at 164, the array length.
 */
namespace Strings;

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
internal class StringTable
{
	/// <summary>
	/// After the static constructor runs, this holds the decoded bytes, not the encoded ones.
	/// </summary>
	internal static byte[] EncodedBytes;

	/// <summary>
	/// One slot per accessor, nine in all; each slot is null until that string is first requested.
	/// </summary>
	internal static string?[] DecodedStrings;

	/// <summary>
	/// Stores the decoded string in its slot, so later calls through the accessor's ?? skip
	/// decoding.
	/// </summary>
	private static string Decode(int index, int offset, int count)
	{
		string result = System.Text.Encoding.UTF8.GetString(EncodedBytes, offset, count);
		DecodedStrings[index] = result;
		return result;
	}

	/// <summary>
	/// Each accessor has a fixed slot, offset and count; here slot 0 covers bytes 0 to 6.
	/// </summary>
	public static string AgentFlag() => DecodedStrings[0] ?? Decode(0, 0, 7);

	public static string DefaultAgent() => DecodedStrings[1] ?? Decode(1, 7, 6);

	public static string DebugVariable() => DecodedStrings[2] ?? Decode(2, 13, 17);

	public static string DebugValue() => DecodedStrings[3] ?? Decode(3, 30, 1);

	public static string ReceivedPrefix() => DecodedStrings[4] ?? Decode(4, 31, 17);

	public static string ReceivedSuffix() => DecodedStrings[5] ?? Decode(5, 48, 71);

	public static string InvalidJsonPrefix() => DecodedStrings[6] ?? Decode(6, 119, 14);

	public static string ClientFileName() => DecodedStrings[7] ?? Decode(7, 133, 18);

	public static string ErrorPrefix() => DecodedStrings[8] ?? Decode(8, 151, 13);

	/// <summary>
	/// Runs before any accessor, so every Decode call sees restored bytes.
	/// </summary>
	static StringTable()
	{
		DecodedStrings = new string[9];
		byte[] array = EncodedBytes = new byte[]
		{
			135, 134, 201, 206, 203, 193, 216, 206, 206, 194,
			213, 197, 195, 228, 230, 234, 251, 233, 252, 230,
			246, 240, 243, 246, 237, 247, 245, 243, 227, 240,
			133, 197, 235, 242, 228, 230, 239, 235, 172, 228,
			229, 237, 239, 243, 227, 227, 164, 173, 186, 248,
			240, 248, 236, 236, 167, 189, 252, 252, 228, 177,
			220, 196, 219, 219, 198, 203, 134, 134, 206, 156,
			137, 158, 145, 138, 143, 143, 185, 142, 128, 201,
			218, 148, 138, 217, 159, 145, 220, 152, 132, 150,
			158, 133, 214, 131, 156, 144, 234, 162, 187, 165,
			175, 161, 168, 237, 166, 172, 165, 178, 230, 169,
			171, 177, 250, 175, 170, 184, 189, 180, 245, 180,
			188, 165, 177, 189, 191, 179, 244, 159, 121, 100,
			102, 19, 14, 108, 110, 66, 67, 81, 68, 15,
			113, 78, 74, 65, 85, 76, 75, 23, 91, 71,
			89, 94, 80, 92, 81, 67, 82, 26, 92, 90,
			101, 96, 50, 41
		};
		for (int i = 0; i < array.Length; i++)
		{
			// Mixing in the position i means equal bytes at different positions are stored
			// differently; each byte is restored exactly once.
			array[i] = (byte)(array[i] ^ i ^ 0xAA);
		}
	}
}

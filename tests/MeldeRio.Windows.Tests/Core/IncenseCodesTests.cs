using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.Tests.Core;

public class IncenseCodesTests
{
    /// <summary>
    /// A leading "CBC-" is dropped only when six characters follow it, so "CBC-DEF" stays whole. A
    /// '0' or a seventh character gives null.
    /// </summary>
    [Theory]
    [InlineData("ABC-DEF", "ABCDEF")]
    [InlineData("CBC-ABC-DEF", "ABCDEF")]
    [InlineData(" cbc-abc-def ", "ABCDEF")]
    [InlineData("abcdef", "ABCDEF")]
    [InlineData("CBC-DEF", "CBCDEF")]
    [InlineData("https://share.example/room/xyz234?x=1", "XYZ234")]
    [InlineData("ABC-DE0", null)]
    [InlineData("ABC-DEFG", null)]
    public void Parse_TakesCodesWithAndWithoutThePrefix(string input, string? code) =>
        Assert.Equal(code, IncenseCodes.Parse(input));
}

namespace MeldeRio.Windows.Core.Island;

/// <summary>Raised when a message does not conform to the Island protocol.</summary>
public sealed class IslandProtocolException : System.Exception
{
    /// <summary>
    /// Carries only a message; the parse paths that raise it do not pass on the inner exception.
    /// </summary>
    public IslandProtocolException(string message) : base(message) { }
}

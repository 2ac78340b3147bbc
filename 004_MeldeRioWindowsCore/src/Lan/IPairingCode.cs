/*
 * A pairing code that carries an expiry time and serializes itself to JSON.
 */
namespace MeldeRio.Windows.Core.Lan;

public interface IPairingCode
{
    DateTimeOffset ExpiresAt { get; }
    string ToJson();
}

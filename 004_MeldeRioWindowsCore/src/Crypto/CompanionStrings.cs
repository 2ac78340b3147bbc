namespace MeldeRio.Windows.Core.Crypto;

/// <summary>
/// Messages of the cryptographic exceptions the pairing and message crypto throw.
/// </summary>
internal static class CompanionStrings
{
    /// <summary>
    /// All lengths are in bytes. Each message names the size its check expects, so a changed size
    /// must be changed here too.
    /// </summary>
    public const string NonceInvalid = "The nonce must be 12 bytes.";
    public const string CiphertextInvalid = "The ciphertext is too short or too long.";
    public const string ContentKeyInvalidLength = "The content key must be 32 bytes.";
    public const string PublicKeyX963InvalidLength = "The X9.63 public key must be 65 bytes.";
    /// <summary>
    /// 65 bytes is the 0x04 prefix plus 32-byte X and Y coordinates.
    /// </summary>
    public const string PublicKeyX963UncompressedRequired = "The X9.63 public key must be uncompressed (0x04).";
    public const string PrivateKeyScalarInvalidLength = "The private key scalar must be 32 bytes.";
    public const string PrivateKeyNot256Bit = "The private key is not a 256-bit P-256 key.";
    public const string PlatformECDiffieHellmanMissing = "This platform has no ECDiffieHellman for P-256.";
    public const string PairingKeyInvalidLength = "The pairing key must be 32 bytes.";
}

/*
 * Shared protocol limits, key and nonce sizes, domain-separation labels and time windows.
 */
using System;

namespace MeldeRio.Windows.Core.Protocol;

public static class ProtocolConstants
{
    public const int Version = 1;
    public const int DedupeCapacity = 512;
    public const int MaxTextUtf8Bytes = 65_536;
    public const int MaxPlaintextJsonBytes = 393_472;
    public const int PublicKeyLength = 65;
    public const int SymmetricKeyLength = 32;
    public const int PairingKeyLength = 32;
    public const int NonceLength = 12;
    public const int TagLength = 16;
    /// <summary>
    /// Equals MaxPlaintextJsonBytes plus TagLength: 393,472 + 16 = 393,488 bytes.
    /// </summary>
    public const int MaxCiphertextLength = 393_488;
    public const int MaxDisplayNameLength = 64;
    public const string PlaintextTypeText = "text/plain";
    public const string PairSaltPrefix = "melderio-pair-v1|";
    public const string ContentKeyInfo = "melderio-clipboard-content-key-v1";
    public const string KeyProofLabel = "melderio-pair-proof-v1";
    /// <summary>Ends the pairId in the pairing salt.</summary>
    public const string DomainSeparatorPair = "|";
    /// <summary>Stands between the fields of the key-proof transcript.</summary>
    public const string DomainSeparator = "|";
    public static readonly TimeSpan EventTtl = TimeSpan.FromSeconds(120);
    public static readonly TimeSpan ClockSkewTolerance = TimeSpan.FromSeconds(300);
    /// <summary>
    /// Ten minutes is longer than EventTtl plus ClockSkewTolerance, which is 120 + 300 = 420
    /// seconds, or seven minutes.
    /// </summary>
    public static readonly TimeSpan DedupeRetention = TimeSpan.FromMinutes(10);
}

using System.Buffers;
using System.Security.Cryptography;
using System.Text;
using MeldeRio.Windows.Core.Protocol;

namespace MeldeRio.Windows.Core.Crypto;

/// <summary>
/// Pairing primitives. The raw ECDH shared secret never becomes the AES key directly;
/// HKDF binds it to K_pair and this exact P-256 pair.
/// </summary>
public static class PairingCrypto
{
    /// <summary>Creates the 256-bit pairing secret.</summary>
    public static byte[] GeneratePairingKey()
    {
        return RandomNumberGenerator.GetBytes(ProtocolConstants.PairingKeyLength);
    }

    /// <summary>Derives K_content from validated peer public-key bytes.</summary>
    public static byte[] DeriveContentKey(ECDiffieHellman localPrivateKey, ReadOnlySpan<byte> peerPublicKeyX963,
        string pairId, ReadOnlySpan<byte> pairingKey)
    {
        // The raw secret is wiped in finally, even when the salt check or HKDF throws.
        var rawSecret = DeriveRawSharedSecret(localPrivateKey, peerPublicKeyX963);
        try
        {
            // The salt mixes in pairId and K_pair, so the same ECDH key pair gives a different
            // content key for each pairing.
            var salt = BuildSalt(pairId, pairingKey);
            var info = Encoding.UTF8.GetBytes(ProtocolConstants.ContentKeyInfo);
            return HKDF.DeriveKey(HashAlgorithmName.SHA256, rawSecret,
                ProtocolConstants.SymmetricKeyLength, salt, info);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(rawSecret);
        }
    }

    /// <summary>Performs raw P-256 ECDH with a temporary imported peer key.</summary>
    public static byte[] DeriveRawSharedSecret(ECDiffieHellman localPrivateKey, ReadOnlySpan<byte> peerPublicKeyX963)
    {
        using var peerEcdh = P256Keys.ImportPublicKeyX963(peerPublicKeyX963);
        // PublicKey is a separate disposable object, so it is disposed apart from the imported
        // peer key.
        using var publicKey = peerEcdh.PublicKey;
        var localHandle = localPrivateKey;
        return localHandle.DeriveRawSecretAgreement(publicKey);
    }

    /// <summary>Builds the UTF-8 pairId plus K_pair salt.</summary>
    public static byte[] BuildSalt(string pairId, ReadOnlySpan<byte> pairingKey)
    {
        EnsurePairingKey(pairingKey);
        // The separator after pairId keeps the text boundary from running into the key bytes.
        var prefix = Encoding.UTF8.GetBytes(ProtocolConstants.PairSaltPrefix + pairId + ProtocolConstants.DomainSeparatorPair);
        // The hash input is the prefix bytes followed by all 32 key bytes; it holds the secret, so
        // it is wiped after hashing.
        var material = new byte[prefix.Length + pairingKey.Length];
        prefix.CopyTo(material, 0);
        pairingKey.CopyTo(material.AsSpan(prefix.Length));
        try
        {
            return SHA256.HashData(material);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(material);
        }
    }

    /// <summary>Creates the key-proof transcript from the ids and the base64url x9.63 public keys.</summary>
    public static byte[] BuildProofTranscript(string pairId, string senderDeviceId,
        ReadOnlySpan<byte> receiverPublicKeyX963, ReadOnlySpan<byte> senderPublicKeyX963)
    {
        // Separators between fields keep different id and key splits from producing the same
        // transcript; both sides must build this string identically.
        var value = ProtocolConstants.KeyProofLabel + pairId + ProtocolConstants.DomainSeparator
            + senderDeviceId + ProtocolConstants.DomainSeparator
            + Base64Url.Encode(receiverPublicKeyX963) + ProtocolConstants.DomainSeparator
            + Base64Url.Encode(senderPublicKeyX963);
        return Encoding.UTF8.GetBytes(value);
    }

    /// <summary>Computes the 32-byte HMAC-SHA256 over the transcript bytes exactly.</summary>
    public static byte[] ComputeKeyProof(ReadOnlySpan<byte> pairingKey, ReadOnlySpan<byte> transcript)
    {
        EnsurePairingKey(pairingKey);
        return HMACSHA256.HashData(pairingKey, transcript);
    }

    /// <summary>Verifies a 32-byte proof without a length-dependent comparison shortcut.</summary>
    public static bool VerifyKeyProof(ReadOnlySpan<byte> pairingKey, ReadOnlySpan<byte> transcript,
        ReadOnlySpan<byte> proof)
    {
        // The length is checked first because FixedTimeEquals returns false at once for unequal
        // lengths.
        if (proof.Length != 32)
        {
            return false;
        }

        var expected = ComputeKeyProof(pairingKey, transcript);
        // A constant-time comparison does not reveal how many leading bytes of the proof matched.
        return CryptographicOperations.FixedTimeEquals(expected, proof);
    }

    /// <summary>Fails closed if the caller supplies a wrong-size pairing secret.</summary>
    private static void EnsurePairingKey(ReadOnlySpan<byte> pairingKey)
    {
        if (pairingKey.Length != ProtocolConstants.PairingKeyLength)
        {
            throw new CryptographicException(CompanionStrings.PairingKeyInvalidLength);
        }
    }
}

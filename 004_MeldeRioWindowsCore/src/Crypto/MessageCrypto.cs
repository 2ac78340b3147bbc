/*
 * Encrypts and decrypts single clipboard frames with AES-GCM. Encrypt authenticates the envelope
 * header fields as associated data and stores the ciphertext with the tag appended. Decrypt splits
 * that buffer, rebuilds the associated data from the envelope and checks the tag. Both methods
 * check the key length first.
 */
using System.Buffers;
using System.Security.Cryptography;
using MeldeRio.Windows.Core.Protocol;

namespace MeldeRio.Windows.Core.Crypto;

/// <summary>AES-256-GCM framing with the associated data and a 16-byte tag.</summary>
public static class MessageCrypto
{
    /// <summary>
    /// Encrypts one clipboard frame. A supplied <paramref name="nonce"/> is only for
    /// deterministic tests and must be exactly 12 random bytes in production.
    /// </summary>
    public static ClipboardEnvelope Encrypt(ReadOnlySpan<byte> contentKey, string pairId,
        string messageId, string senderDeviceId, long createdAtMs, long expiresAtMs,
        ReadOnlySpan<byte> plaintext, byte[]? nonce = null)
    {
        EnsureKey(contentKey);
        // When no nonce is supplied, a fresh random one is drawn for each call. A supplied nonce
        // is still length-checked, because AesGcm requires the exact nonce size.
        nonce ??= RandomNumberGenerator.GetBytes(ProtocolConstants.NonceLength);
        if (nonce.Length != ProtocolConstants.NonceLength)
        {
            throw new CryptographicException(CompanionStrings.NonceInvalid);
        }

        // The version is fixed at 1 and the same value goes into the returned envelope. The
        // associated data that Decrypt rebuilds therefore matches what was authenticated here, and
        // any header field changed in transit makes decryption fail.
        var associatedData = ClipboardEnvelope.BuildAssociatedData(
            1, pairId, messageId, senderDeviceId, createdAtMs, expiresAtMs);
        // Ciphertext and tag share one buffer: the ciphertext bytes come first, followed by the
        // tag. For example, 5 plaintext bytes give 5 + TagLength bytes. Decrypt depends on this
        // layout.
        var combined = new byte[plaintext.Length + ProtocolConstants.TagLength];
        using var gcm = new AesGcm(contentKey, ProtocolConstants.TagLength);
        gcm.Encrypt(nonce, plaintext, combined.AsSpan(0, plaintext.Length),
            combined.AsSpan(plaintext.Length), associatedData);
        return new ClipboardEnvelope(
            1, pairId, messageId, senderDeviceId,
            createdAtMs, expiresAtMs, nonce, combined);
    }

    /// <summary>Decrypts one frame using the transport field order.</summary>
    public static byte[] Decrypt(ReadOnlySpan<byte> contentKey, ClipboardEnvelope envelope)
    {
        EnsureKey(contentKey);
        if (envelope.Nonce.Length != ProtocolConstants.NonceLength)
        {
            throw new CryptographicException(CompanionStrings.NonceInvalid);
        }

        // A buffer shorter than a tag cannot be valid. A buffer exactly one tag long is accepted
        // and decrypts to an empty plaintext.
        if (envelope.Ciphertext.Length < ProtocolConstants.TagLength)
        {
            throw new CryptographicException(CompanionStrings.CiphertextInvalid);
        }

        var cipherLength = envelope.Ciphertext.Length - ProtocolConstants.TagLength;
        var ciphertext = envelope.Ciphertext.AsSpan(0, cipherLength);
        var tag = envelope.Ciphertext.AsSpan(cipherLength);
        var plaintext = new byte[cipherLength];
        using var gcm = new AesGcm(contentKey, ProtocolConstants.TagLength);
        // A tag that does not match the key, nonce, ciphertext or associated data throws a
        // CryptographicException, and no plaintext is returned.
        gcm.Decrypt(envelope.Nonce, ciphertext, tag, plaintext, envelope.BuildAssociatedData());
        return plaintext;
    }

    /// <summary>Rejects content keys that are not exactly 32 bytes.</summary>
    private static void EnsureKey(ReadOnlySpan<byte> contentKey)
    {
        if (contentKey.Length != ProtocolConstants.SymmetricKeyLength)
        {
            throw new CryptographicException(CompanionStrings.ContentKeyInvalidLength);
        }
    }
}

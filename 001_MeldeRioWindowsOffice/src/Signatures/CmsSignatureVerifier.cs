/*
 * Checks a CMS SignedData signature with SignedCms and, only when that fails with the "Invalid
 * signature parameters" message, re-parses the raw encoding and verifies the single signer's RSA
 * PKCS#1 signature over its signed attributes. The ref string names the step in progress, so a
 * caller can report where verification stopped.
 */
using System;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace MeldeRio.Windows.Office.Signatures;

internal static class CmsSignatureVerifier
{
    /// <summary>
    /// Because check is set before each step, after an exception it names the step that threw.
    /// </summary>
    internal static void Check(SignedCms cms, ReadOnlyMemory<byte> encoded, HashAlgorithmName digest, ref string check)
    {
        check = "SignedCms.CheckSignature(verifySignatureOnly: true)";
        try
        {
            cms.CheckSignature(verifySignatureOnly: true);
        }
        catch (CryptographicException error) when (
            error.Message.TrimEnd('.').Equals("Invalid signature parameters", StringComparison.Ordinal))
        {
            check = "RSA fallback (original signed attributes)";
            if (!VerifyLegacyRsa(cms, encoded, digest))
            {
                check = "RSA fallback rejected signature/encoding after SignedCms.CheckSignature";
                // Rethrows the original SignedCms exception.
                throw;
            }
        }
    }

    /// <summary>
    /// Returns false for shapes it does not handle, while malformed encoding makes the AsnReader
    /// calls throw.
    /// </summary>
    private static bool VerifyLegacyRsa(SignedCms cms, ReadOnlyMemory<byte> encoded, HashAlgorithmName digest)
    {
        var root = new AsnReader(encoded, AsnEncodingRules.BER).ReadSequence();
        if (root.ReadObjectIdentifier() != "1.2.840.113549.1.7.2")
            return false;
        var signedData = root.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0));
        var signedFields = signedData.ReadSequence();
        // Skips version, digestAlgorithms and encapContentInfo, then the optional [0] certificates
        // and [1] crls, in SignedData order.
        _ = signedFields.ReadInteger();
        _ = signedFields.ReadSetOf();
        _ = signedFields.ReadSequence();
        if (signedFields.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 0)))
            signedFields.ReadEncodedValue();
        if (signedFields.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 1)))
            signedFields.ReadEncodedValue();
        var signerInfos = signedFields.ReadSetOf();
        var signerInfo = signerInfos.ReadSequence();
        // Exactly one signer is accepted; a second one throws here.
        signerInfos.ThrowIfNotEmpty();
        signedFields.ThrowIfNotEmpty();
        _ = signerInfo.ReadInteger();
        _ = signerInfo.ReadEncodedValue();
        _ = signerInfo.ReadSequence();
        if (!signerInfo.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 0)))
            return false;
        var encodedAttributes = signerInfo.ReadEncodedValue().ToArray();
        var algorithm = signerInfo.ReadSequence().ReadObjectIdentifier();
        // rsaEncryption defers to the caller's digest, while the other OIDs fix the hash, which
        // must still equal digest.
        var hashAlgorithm = algorithm switch
        {
            "1.2.840.113549.1.1.1" => digest,
            "1.2.840.113549.1.1.5" => HashAlgorithmName.SHA1,
            "1.2.840.113549.1.1.11" => HashAlgorithmName.SHA256,
            "1.2.840.113549.1.1.12" => HashAlgorithmName.SHA384,
            "1.2.840.113549.1.1.13" => HashAlgorithmName.SHA512,
            _ => default
        };
        if (hashAlgorithm == default || hashAlgorithm != digest)
            return false;
        var signature = signerInfo.ReadOctetString();
        // The signature covers the attributes encoded as a SET, so the implicit [0] tag byte is
        // replaced by the SET tag 0x31.
        encodedAttributes[0] = 0x31;
        // A signer without a certificate yields false.
        using var key = cms.SignerInfos[0].Certificate?.GetRSAPublicKey();
        return key is not null && key.VerifyData(
            encodedAttributes, signature, digest, RSASignaturePadding.Pkcs1);
    }
}

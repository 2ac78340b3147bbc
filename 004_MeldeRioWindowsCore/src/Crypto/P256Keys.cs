using System.Security.Cryptography;

namespace MeldeRio.Windows.Core.Crypto;

/// <summary>
/// P-256 key encoding. X9.63 is 65 bytes and is the public key format;
/// private keys are exported as PKCS#8.
/// </summary>
public static class P256Keys
{
    /// <summary>
    /// P-256 coordinates and the private scalar are each 32 bytes, so an X9.63 point is 1 + 32 + 32
    /// = 65 bytes.
    /// </summary>
    private const int CoordinateLength = 32;

    /// <summary>Creates a fresh managed P-256 ECDH key.</summary>
    public static ECDiffieHellman Generate()
    {
        return ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
    }

    /// <summary>Exports <c>0x04 || x || y</c>, 65 bytes.</summary>
    public static byte[] ExportPublicKeyX963(ECDiffieHellman key)
    {
        var parameters = key.ExportParameters(false);
        // A missing coordinate is reported as a length error, since no valid 65-byte encoding can
        // be built.
        var x = parameters.Q.X ?? throw new CryptographicException(CompanionStrings.PublicKeyX963InvalidLength);
        var y = parameters.Q.Y ?? throw new CryptographicException(CompanionStrings.PublicKeyX963InvalidLength);
        // Coordinates are written at fixed offsets with no padding, so any other length would
        // produce a malformed key.
        if (x.Length != CoordinateLength || y.Length != CoordinateLength)
        {
            throw new CryptographicException(CompanionStrings.PublicKeyX963InvalidLength);
        }

        var encoded = new byte[1 + CoordinateLength * 2];
        // 0x04 marks the uncompressed form, the only one ToParameters accepts.
        encoded[0] = 0x04;
        x.CopyTo(encoded, 1);
        y.CopyTo(encoded, 1 + CoordinateLength);
        return encoded;
    }

    /// <summary>Imports a public key after enforcing the uncompressed P-256 format.</summary>
    public static ECDiffieHellman ImportPublicKeyX963(ReadOnlySpan<byte> x963)
    {
        var parameters = ToParameters(x963, null);
        return Create(parameters);
    }

    /// <summary>Imports a raw 32-byte scalar together with its matching x9.63 public key.</summary>
    public static ECDiffieHellman ImportPrivateKeyRaw(ReadOnlySpan<byte> scalar, ReadOnlySpan<byte> publicX963)
    {
        if (scalar.Length != CoordinateLength)
        {
            throw new CryptographicException(CompanionStrings.PrivateKeyScalarInvalidLength);
        }

        // The scalar is copied into an array because ECParameters stores D as byte[].
        var parameters = ToParameters(publicX963, [.. scalar]);
        return Create(parameters);
    }

    /// <summary>Creates a key agreement instance or reports ECDH absence on the platform.</summary>
    private static ECDiffieHellman Create(ECParameters parameters)
    {
        try
        {
            return ECDiffieHellman.Create(parameters);
        }
        catch (PlatformNotSupportedException ex)
        {
            // A missing platform ECDH is rethrown as CryptographicException, so callers need to
            // catch only one exception type.
            throw new CryptographicException(CompanionStrings.PlatformECDiffieHellmanMissing, ex);
        }
    }

    /// <summary>Exports the private key as PKCS#8.</summary>
    public static byte[] ExportPrivateKeyPkcs8(ECDiffieHellman key)
    {
        return key.ExportPkcs8PrivateKey();
    }

    /// <summary>Imports a PKCS#8 private key and verifies its key size.</summary>
    public static ECDiffieHellman ImportPrivateKeyPkcs8(ReadOnlySpan<byte> pkcs8)
    {
        // The curve comes from the PKCS#8 data, so only the 256-bit size is checked afterwards.
        var ecdh = ECDiffieHellman.Create();
        try
        {
            ecdh.ImportPkcs8PrivateKey(pkcs8, out _);
            if (ecdh.KeySize != 256)
            {
                throw new CryptographicException(CompanionStrings.PrivateKeyNot256Bit);
            }

            return ecdh;
        }
        catch
        {
            // A half-imported key is disposed before rethrowing, so a failed import leaks no
            // native handle.
            ecdh.Dispose();
            throw;
        }
    }

    /// <summary>Builds explicit .NET parameters without relying on implicit curve imports.</summary>
    private static ECParameters ToParameters(ReadOnlySpan<byte> x963, byte[]? privateScalar)
    {
        // Compressed and hybrid encodings are rejected, so only the 0x04 form of 65 bytes gets
        // through.
        if (x963.Length != 1 + CoordinateLength * 2 || x963[0] != 0x04)
        {
            throw new CryptographicException(CompanionStrings.PublicKeyX963UncompressedRequired);
        }

        var parameters = new ECParameters
        {
            Curve = ECCurve.NamedCurves.nistP256,
            Q = new ECPoint
            {
                X = x963.Slice(1, CoordinateLength).ToArray(),
                Y = x963.Slice(1 + CoordinateLength, CoordinateLength).ToArray()
            },
            D = privateScalar
        };

        // Validate rejects inconsistent parameters before they reach the platform import.
        parameters.Validate();
        return parameters;
    }
}

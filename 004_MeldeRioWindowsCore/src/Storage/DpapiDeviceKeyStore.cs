/*
 * Returns the device's ECDH key, read from a DPAPI-protected file, or a newly generated P-256 key
 * that is saved protected when the file is missing or fails to unprotect or import. The plaintext
 * PKCS#8 bytes are wiped after use on both paths.
 */
using System.Security.Cryptography;
using MeldeRio.Windows.Core.Crypto;
using MeldeRio.Windows.Core.Diagnostics;

namespace MeldeRio.Windows.Core.Storage;

/// <summary>
/// Stores the ECDH device private key as DPAPI(CurrentUser) ciphertext. The plaintext key never
/// touches disk; on a user account change the blob simply fails to unprotect and gets replaced.
/// </summary>
public sealed class DpapiDeviceKeyStore : IDeviceKeyStore
{
    private const string Purpose = "device-key-v1";

    private readonly LocalFiles files;
    private readonly ICompanionLog log;

    public DpapiDeviceKeyStore(LocalFiles files, ICompanionLog log)
    {
        this.files = files;
        this.log = log;
    }

    public ECDiffieHellman GetOrCreate()
    {
        var blob = files.ReadAllBytesOrNull(LocalFiles.DeviceKeyFileName);
        if (blob is not null)
        {
            byte[]? pkcs8 = null;
            try
            {
                // The same Purpose value is passed here and to Protect below, so a blob written by
                // this class is read back with matching arguments.
                pkcs8 = DpapiProtector.Unprotect(blob, Purpose);
                return P256Keys.ImportPrivateKeyPkcs8(pkcs8);
            }
            catch (CryptographicException ex)
            {
                // Only a CryptographicException leads to a fresh key; any other exception
                // propagates to the caller.
                log.Error("Device key blob unreadable; generating a new one", ex);
            }
            finally
            {
                if (pkcs8 is not null) { CryptographicOperations.ZeroMemory(pkcs8); }
            }
        }

        var key = P256Keys.Generate();
        var exported = P256Keys.ExportPrivateKeyPkcs8(key);
        try
        {
            // This replaces any unreadable blob, so the next call loads this key instead of
            // generating another.
            files.WriteAllBytesAtomic(LocalFiles.DeviceKeyFileName, DpapiProtector.Protect(exported, Purpose));
        }
        finally
        {
            CryptographicOperations.ZeroMemory(exported);
        }

        return key;
    }

    public void Delete() => files.Delete(LocalFiles.DeviceKeyFileName);
}

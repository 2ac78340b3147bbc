// Stand-in for Windows DPAPI (ProtectedData, user scope) off Windows, where ProtectedData throws
// PlatformNotSupportedException. DpapiProtector calls it only when not on Windows. A random 256-bit
// key, made once per user, is kept in a file under the user's profile that only that user can read;
// each blob is sealed with AES-GCM, the caller's entropy bound in as associated data, so a blob read
// with another purpose, or changed, throws CryptographicException as DPAPI does.
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace MeldeRio.Windows.Core.Storage;

[UnsupportedOSPlatform("windows")]
internal static class DpapiStandIn
{
    private const int KeySize = 32;
    private const int NonceSize = 12;
    private const int TagSize = 16;

    private static readonly Lazy<byte[]> Key = new(LoadOrCreateKey, LazyThreadSafetyMode.PublicationOnly);

    /// <summary>Blob layout: nonce, tag, ciphertext.</summary>
    public static byte[] Protect(byte[] data, byte[] entropy)
    {
        var blob = new byte[NonceSize + TagSize + data.Length];
        var nonce = blob.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(Key.Value, TagSize);
        aes.Encrypt(nonce, data, blob.AsSpan(NonceSize + TagSize), blob.AsSpan(NonceSize, TagSize), entropy);
        return blob;
    }

    public static byte[] Unprotect(byte[] blob, byte[] entropy)
    {
        if (blob.Length < NonceSize + TagSize)
        {
            throw new CryptographicException("The data is not a protected blob.");
        }

        var data = new byte[blob.Length - NonceSize - TagSize];
        using var aes = new AesGcm(Key.Value, TagSize);
        aes.Decrypt(blob.AsSpan(0, NonceSize), blob.AsSpan(NonceSize + TagSize), blob.AsSpan(NonceSize, TagSize), data, entropy);
        return data;
    }

    /// <summary>
    /// The key is written to a temporary file first and moved into place without overwriting, so two
    /// processes starting at once both end up with the one key that landed first.
    /// </summary>
    private static byte[] LoadOrCreateKey()
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolderOption.DoNotVerify), "MeldeRio.Dpapi");
        var path = Path.Combine(folder, "user.key");
        if (!File.Exists(path))
        {
            Directory.CreateDirectory(folder, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var tmp = path + "." + Guid.NewGuid().ToString("N");
            using (var stream = new FileStream(tmp, new FileStreamOptions
            {
                Mode = FileMode.CreateNew,
                Access = FileAccess.Write,
                UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite,
            }))
            {
                stream.Write(RandomNumberGenerator.GetBytes(KeySize));
            }

            try
            {
                File.Move(tmp, path);
            }
            catch (IOException) when (File.Exists(path))
            {
                File.Delete(tmp);
            }
        }

        var key = File.ReadAllBytes(path);
        return key.Length == KeySize ? key : throw new CryptographicException("The user key file is damaged.");
    }
}

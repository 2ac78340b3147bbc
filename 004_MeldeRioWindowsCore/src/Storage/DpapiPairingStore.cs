using System;
using System.Security.Cryptography;
using System.Text.Json;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Handoff;

namespace MeldeRio.Windows.Core.Storage;

/// <summary>DPAPI-protected PairingState at <c>%LOCALAPPDATA%\MeldeRio\Companion\pairing.bin</c>.
/// Atomic write via temp+rename. Decryption failures leave the file in place and report unpaired.</summary>
public sealed class DpapiPairingStore : IPairingStore
{
    private LocalFiles _files;
    private ICompanionLog _log;
    /// <summary>
    /// This feeds the DPAPI entropy, so renaming it makes an existing pairing.bin undecryptable and
    /// Load reports unpaired.
    /// </summary>
    private const string Purpose = "pairing-v1";

    public DpapiPairingStore(LocalFiles files, ICompanionLog log)
    {
        _files = files;
        _log = log;
    }

    public PairingState? Load()
    {
        var blob = _files.ReadAllBytesOrNull(LocalFiles.PairingFileName);
        // No file means the device has never been paired or was unpaired through Delete.
        if (blob is null) return null;

        byte[]? plaintext = null;
        try
        {
            plaintext = DpapiProtector.Unprotect(blob, Purpose);
            return JsonSerializer.Deserialize<PairingState>(plaintext);
        }
        catch (Exception e) when (e is CryptographicException or JsonException)
        {
            // The ciphertext is left in place on purpose: deleting it on a failure that may be transient
            // would turn it into permanent loss of the device's pairing.
            _log.Error("pairing.bin decrypt failed; leaving ciphertext in place", e);
            return null;
        }
        finally
        {
            // Runs on success and on failure, so the decrypted JSON bytes never outlive this call.
            if (plaintext is not null) CryptographicOperations.ZeroMemory(plaintext);
        }
    }

    public void Save(PairingState state)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(state);
        try
        {
            var protectedBlob = DpapiProtector.Protect(json, Purpose);
            _files.WriteAllBytesAtomic(LocalFiles.PairingFileName, protectedBlob);
        }
        finally
        {
            // The serialized plaintext is wiped even if protection or the write throws.
            CryptographicOperations.ZeroMemory(json);
        }
    }

    /// <summary>
    /// Load never removes the ciphertext, so this is the path in this class that does.
    /// </summary>
    public void Delete() => _files.Delete(LocalFiles.PairingFileName);
}

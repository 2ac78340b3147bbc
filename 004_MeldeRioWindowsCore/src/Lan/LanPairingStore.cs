/*
 * Persists one LAN pairing record, including the shared content key, as a DPAPI-protected JSON
 * blob in a single local file. Save serializes, protects and writes the blob. Load reads,
 * unprotects and deserializes it, and Delete removes the file. The plaintext JSON buffer is wiped
 * in both directions whether or not the operation succeeds.
 */
using System.Security.Cryptography;
using System.Text.Json;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.Core.Lan;

/// <summary>
/// 端末ペアリング状態（pairId・送受信端末・共有コンテンツ鍵・ペアリング日時）。
/// ContentKey を含むため、Windows DPAPI で自ユーザーに束ねて保存する。
/// </summary>
public sealed record LanPairingState(
    string PairId,
    string SenderDeviceId,
    string ReceiverDeviceId,
    string SenderDisplayName,
    byte[] ContentKey,
    DateTimeOffset PairedAt);

public sealed class DpapiLanPairingStore : ILanPairingStore
{
    /// <summary>
    /// The same purpose string is passed to both Protect and Unprotect, so Save and Load must keep
    /// using an identical value.
    /// </summary>
    private const string Purpose = "lan-pairing-v1";

    private readonly LocalFiles _files;
    private readonly ICompanionLog _log;

    public DpapiLanPairingStore(LocalFiles files, ICompanionLog log)
    {
        _files = files;
        _log = log;
    }

    /// <summary>
    /// 保存済み状態が無い場合・本機で復号できない形式・破損ファイルのいずれでも null
    /// （=未ペアリング）を返す。復号した平文バッファは即座にゼロ化する。
    /// </summary>
    public LanPairingState? Load()
    {
        byte[]? blob = _files.ReadAllBytesOrNull(LocalFiles.LanPairingFileName);
        if (blob is null)
        {
            return null;
        }

        byte[]? plain = null;
        try
        {
            plain = DpapiProtector.Unprotect(blob, Purpose);
            // A file whose JSON is the literal null also yields null here, just as a missing file
            // does.
            return JsonSerializer.Deserialize<LanPairingState>(plain);
        }
        catch (Exception ex) when (ex is CryptographicException or JsonException)
        {
            _log.Error(ErrorIds.LanPairingLoadFailed, ex);
            return null;
        }
        finally
        {
            if (plain is not null)
            {
                // Runs on every path, including the return, so the decrypted key bytes do not stay
                // in the array.
                CryptographicOperations.ZeroMemory(plain);
            }
        }
    }

    public void Save(LanPairingState state)
    {
        // This byte array holds the content key in clear. The finally block zeroes it even when
        // Protect or the write throws.
        byte[] plain = JsonSerializer.SerializeToUtf8Bytes(state);
        try
        {
            byte[] protectedBlob = DpapiProtector.Protect(plain, Purpose);
            _files.WriteAllBytesAtomic(LocalFiles.LanPairingFileName, protectedBlob);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(plain);
        }
    }

    /// <summary>
    /// Removes only the stored blob. Any state already returned by Load stays in memory.
    /// </summary>
    public void Delete() => _files.Delete(LocalFiles.LanPairingFileName);
}

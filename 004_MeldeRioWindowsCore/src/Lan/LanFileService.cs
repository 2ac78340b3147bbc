/*
 * Finds peers on the local network through UDP broadcast beacons and exchanges file offers and
 * text messages with them over TLS 1.3 TCP connections. Start creates a self-signed certificate
 * and opens the TCP listener. When a beacon port is set, it also starts loops that broadcast this
 * host's port and certificate hash every two seconds and collect other hosts' beacons into a peer
 * table that drops silent entries. A sender pins the peer's advertised hash, writes one
 * newline-terminated JSON offer and waits for a JSON ok reply before streaming raw file bytes and
 * reading a final ok. The receiver validates the offer, raises OfferReceived, waits for a
 * decision, then writes each file to a .part file and moves it to a reserved name.
 */
using System.Buffers;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Protocol;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.Core.Lan;

/// <summary>
/// The name is sanitized for display, and reserve maps an incoming file name to a target path. A
/// beacon port of 0 turns discovery off in Start, and a listener port of 0 lets the OS pick a free
/// port.
/// </summary>
public sealed class LanFileService(
    string name,
    Func<string, string> reserve,
    ICompanionLog log,
    int beaconPort = LanFileService.BeaconPort,
    int port = LanFileService.PreferredPort) : IAsyncDisposable
{
    public const int BeaconPort = 47293;
    public const int PreferredPort = 47294;
    public const long FreeMaxFileBytes = 500_000_000;
    /// <summary>
    /// 2^40 bytes. Larger files are skipped when sending and make a received offer invalid.
    /// </summary>
    public const long MaxFileBytes = 1_099_511_627_776;
    public const int MaxFiles = 100;
    public const int MaxTextChars = 10_000;
    /// <summary>
    /// How long the receiver waits for a decision on a file offer. Text offers get the longer
    /// TextTimeout.
    /// </summary>
    public static readonly TimeSpan OfferTimeout = TimeSpan.FromMinutes(2);
    public static readonly TimeSpan TextTimeout = TimeSpan.FromMinutes(10);

    public string? Avatar { get; set; }

    private const string BeaconApp = "melderio-files";
    /// <summary>
    /// Cap on one protocol line. ReadLineAsync throws once this many bytes arrive without a
    /// newline.
    /// </summary>
    private const int MaxLine = 64 * 1024;
    /// <summary>
    /// Offers allowed to wait for a decision at the same time. Further connections are closed
    /// without any reply.
    /// </summary>
    private const int MaxWaitingOffers = 8;
    /// <summary>
    /// Size of the pooled copy buffer and of the FileStream buffers.
    /// </summary>
    private const int ChunkBytes = 81_920;
    private static readonly TimeSpan BeaconEvery = TimeSpan.FromSeconds(2);
    /// <summary>
    /// With beacons every 2 s, a peer is dropped after about three missed beacons.
    /// </summary>
    private static readonly TimeSpan PeerTimeout = TimeSpan.FromSeconds(7);
    /// <summary>
    /// Each read, write or handshake restarts this timer. A stall longer than 30 s cancels the
    /// exchange.
    /// </summary>
    private static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Web defaults give camelCase property names on the wire and case-insensitive reading.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly string _name = DisplayNames.Sanitize(name);
    private readonly Func<string, string> _reserve = reserve;
    private readonly ICompanionLog _log = log;
    private readonly int _beaconPort = beaconPort;
    private readonly int _preferredPort = port;
    /// <summary>
    /// Random per instance. It keys the peer table and lets the beacon listener ignore this host's
    /// own broadcasts.
    /// </summary>
    private readonly string _id = Guid.NewGuid().ToString("D");
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// Keyed by beacon id, with the last UTC time a beacon was seen. Every access locks the
    /// dictionary itself.
    /// </summary>
    private readonly Dictionary<string, (LanPeer Peer, DateTime Seen)> _peers =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Volatile because the setter runs on a caller's thread while the beacon loop and connection
    /// tasks read it.
    /// </summary>
    private volatile bool _receiving = true;
    private X509Certificate2? _certificate;
    private TcpListener? _listener;
    private UdpClient? _udp;
    /// <summary>
    /// Number of offers currently waiting for a decision, changed only through Interlocked.
    /// </summary>
    private int _waiting;
    /// <summary>
    /// The accept and beacon loops combined, so DisposeAsync can wait for them to end.
    /// </summary>
    private Task _loops = Task.CompletedTask;

    public event Action? PeersChanged;
    public event Action<LanFileOffer>? OfferReceived;

    // Off: no beacons, no connections in. Existing transfers still finish.
    public bool Receiving
    {
        get => _receiving;
        set
        {
            if (_receiving == value) return;
            _receiving = value;
            // One bye beacon makes peers drop this host at once instead of after PeerTimeout.
            if (!value && _udp is { } u)
                _ = BroadcastAsync(u, Beacon(true));
        }
    }

    public int Port { get; private set; }

    public IReadOnlyList<LanPeer> Peers
    {
        get
        {
            // Returns a copy taken under the lock, sorted by name ignoring case, so callers can
            // enumerate it freely.
            lock (_peers)
                return _peers.Values.Select(p => p.Peer)
                    .OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
        }
    }

    /// <summary>
    /// Must run before sending or beaconing, because Port and CertificateHash are only set here.
    /// </summary>
    public void Start()
    {
        _certificate = CreateCertificate();
        _listener = Listen(_preferredPort);
        // Read back from the socket because Listen may have fallen back to an OS-chosen port.
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        var loops = new List<Task> { AcceptLoopAsync(_listener, _stop.Token) };
        // With beaconPort 0, TCP still accepts connections but there is no discovery.
        if (_beaconPort != 0)
        {
            try
            {
                _udp = new UdpClient(AddressFamily.InterNetwork);
                _udp.Client.SetSocketOption(
                    SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                // The same socket listens on the beacon port and sends beacons to that port, so
                // every instance hears every other one.
                _udp.Client.Bind(new IPEndPoint(IPAddress.Any, _beaconPort));
                _udp.EnableBroadcast = true;
                loops.Add(BeaconLoopAsync(_udp, _stop.Token));
                loops.Add(ListenBeaconsAsync(_udp, _stop.Token));
            }
            catch (SocketException ex)
            {
                // Discovery failing, for example when the port is taken, leaves TCP receiving
                // running.
                _log.Warn("UDP discovery is unavailable", ex);
                _udp?.Dispose();
                _udp = null;
            }
        }
        _loops = Task.WhenAll(loops);
        _log.Info("LAN transfer listener started");
    }

    public async ValueTask DisposeAsync()
    {
        // A second call returns at once because the token is already canceled.
        if (_stop.IsCancellationRequested) return;
        // The bye beacon is sent before cancelling, while the UDP socket is still open.
        if (_udp is { } u && _receiving)
            await BroadcastAsync(u, Beacon(true)).ConfigureAwait(false);
        await _stop.CancelAsync().ConfigureAwait(false);
        // Stopping the listener and disposing the socket unblock the pending accept and receive.
        // The resulting exceptions are swallowed below.
        _listener?.Stop();
        _udp?.Dispose();
        try { await _loops.ConfigureAwait(false); }
        catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException or SocketException) { }
        _certificate?.Dispose();
        _stop.Dispose();
    }

    /// <summary>
    /// Returns Declined if the receiver says no, Delivered only after the receiver's final ok, and
    /// Failed for any error, which is logged rather than thrown. Only having no usable file throws.
    /// </summary>
    public async Task<LanSendResult> SendAsync(
        LanPeer peer, IReadOnlyList<string> paths, IProgress<double>? progress, CancellationToken token)
    {
        // Only the first 100 paths are considered; missing or oversized files among them are
        // silently dropped. With 150 paths given, paths 101 to 150 are ignored even if some
        // earlier ones are dropped.
        var files = paths.Take(MaxFiles).Select(Path.GetFullPath).Where(File.Exists)
            .Select(p => new FileInfo(p))
            .Where(f => f.Length <= MaxFileBytes).ToList();
        if (files.Count == 0) throw new InvalidOperationException("No regular file to send");
        var total = files.Sum(f => f.Length); var sent = 0L;
        try
        {
            // Either the caller's token or 30 s without progress cancels. CancelAfter is re-armed
            // for each chunk.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(IdleTimeout);
            using var tls = await ConnectAsync(peer, timeout.Token).ConfigureAwait(false);
            // The receiver splits the following byte stream purely by these lengths, so each file
            // must send exactly its announced size.
            var offer = new OfferMessage(1, _name, files.Select(f => new LanFile(f.Name, f.Length)).ToList(),
                Avatar);
            await WriteLineAsync(tls, offer, timeout.Token).ConfigureAwait(false);
            // A reply of ok false gives Declined. A reply that is not JSON throws JsonException
            // and gives Failed.
            if (!ReadOk(await ReadLineAsync(tls, timeout.Token).ConfigureAwait(false)))
                return LanSendResult.Declined;
            var buffer = ArrayPool<byte>.Shared.Rent(ChunkBytes);
            try
            {
                foreach (var file in files)
                {
                    try
                    {
                        // FileShare.None makes opening fail with IOException if another process
                        // has the file open, and keeps its length fixed while it is sent.
                        using var input = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.None, ChunkBytes, true);
                        // A size change since the offer would desynchronize the receiver's byte
                        // counts. Returning disposes the connection.
                        if (input.Length != file.Length)
                            return LanSendResult.Failed;
                        var left = file.Length;
                        while (left > 0)
                        {
                            timeout.CancelAfter(IdleTimeout);
                            // Never reads past the announced length, even if the file grew.
                            var read = await input.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, left)), timeout.Token).ConfigureAwait(false);
                            // End of file before the announced length means the file shrank. This
                            // ends as Failed.
                            if (read == 0) throw new IOException(); await tls.WriteAsync(buffer.AsMemory(0, read), timeout.Token).ConfigureAwait(false);
                            // Progress is over all files. With files of 100 and 300 bytes,
                            // finishing the first reports 0.25.
                            left -= read; sent += read; progress?.Report(total == 0 ? 1 : (double)sent / total);
                        }
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return LanSendResult.Failed; }
                }
            }
            finally { ArrayPool<byte>.Shared.Return(buffer); }
            // The receiver sends this second ok only after every file has been saved.
            return ReadOk(await ReadLineAsync(tls, timeout.Token).ConfigureAwait(false)) ? LanSendResult.Delivered : LanSendResult.Failed;
        }
        catch (ProtocolException ex)
        {
            _log.Warn("LAN transfer was rejected", ex);
            return LanSendResult.Failed;
        }
        catch (Exception ex) when (ex is IOException or SocketException or JsonException or ArgumentException)
        {
            _log.Warn("LAN transfer could not be sent", ex);
            return LanSendResult.Failed;
        }
        catch (AuthenticationException ex)
        {
            _log.Warn("LAN transfer could not authenticate the receiver", ex);
            return LanSendResult.Failed;
        }
        catch (OperationCanceledException ex)
        {
            // Covers both the idle timer and the caller's own cancellation.
            _log.Warn("LAN transfer attempt timed out", ex);
            return LanSendResult.Failed;
        }
        catch (Exception ex)
        {
            _log.Warn("LAN transfer failed unexpectedly", ex);
            return LanSendResult.Failed;
        }
    }

    // Send one text message to a named peer. It uses the same
    // authenticated channel as file offers.
    public async Task<LanSendResult> SendTextAsync(LanPeer peer, string text, CancellationToken token = default)
    {
        // Sends an offer with an empty file list and the text. No bytes follow, and the single
        // reply decides Delivered or Declined.
        try
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(IdleTimeout);
            using var tls = await ConnectAsync(peer, timeout.Token).ConfigureAwait(false);
            // The receiver accepts only 1 to 10,000 characters. Otherwise it replies ok false,
            // which shows up here as Declined.
            var offer = new OfferMessage(1, _name, [], Avatar, text);
            await WriteLineAsync(tls, offer, timeout.Token).ConfigureAwait(false);
            var ok = ReadOk(await ReadLineAsync(tls, timeout.Token).ConfigureAwait(false));
            return ok ? LanSendResult.Delivered : LanSendResult.Declined;
        }
        catch (ProtocolException ex)
        {
            _log.Warn("LAN text message was rejected", ex);
            return LanSendResult.Failed;
        }
        catch (Exception ex) when (ex is IOException or SocketException or JsonException or ArgumentException)
        {
            _log.Warn("LAN text message could not be sent", ex);
            return LanSendResult.Failed;
        }
        catch (AuthenticationException ex)
        {
            _log.Warn("LAN text message could not authenticate the receiver", ex);
            return LanSendResult.Failed;
        }
        catch (OperationCanceledException ex)
        {
            _log.Warn("LAN text message timed out", ex);
            return LanSendResult.Failed;
        }
        catch (Exception ex)
        {
            _log.Warn("LAN text message failed unexpectedly", ex);
            return LanSendResult.Failed;
        }
    }

    /// <summary>
    /// Each connection runs in its own task, so an offer waiting for a decision does not stop new
    /// connections. One failed accept is logged and the loop continues.
    /// </summary>
    private async Task AcceptLoopAsync(TcpListener listener, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(token).ConfigureAwait(false); }
            catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException) { break; }
            catch (SocketException ex) { _log.Warn("LAN connection was lost", ex); continue; }
            // These tasks are not part of _loops, so DisposeAsync does not wait for them. They
            // only see the canceled token.
            _ = ReceiveAsync(client, token);
        }
    }

    private async Task ReceiveAsync(TcpClient client, CancellationToken token)
    {
        using var owned = client; using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token); timeout.CancelAfter(IdleTimeout);
        SslStream? tls = null;
        LanFileOffer? offer = null;
        try
        {
            // While receiving is off, the connection is closed before any TLS handshake.
            if (!_receiving)
                return;
            // Checked before the handshake to shed load, and again after parsing, because other
            // offers may have started waiting meanwhile.
            if (_waiting >= MaxWaitingOffers) return;
            tls = new SslStream(client.GetStream(), false);
            await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
            {
                ServerCertificate = _certificate,
                ClientCertificateRequired = false,
                EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls13,
                EncryptionPolicy = EncryptionPolicy.RequireEncryption,
                CertificateRevocationCheckMode = X509RevocationMode.NoCheck
            }, timeout.Token).ConfigureAwait(false);
            var line = await ReadLineAsync(tls, timeout.Token).ConfigureAwait(false);
            offer = ParseOffer(line);
            if (offer is null)
            {
                _log.Warn("Invalid LAN offer rejected");
                // The explicit false lets a sender report Declined instead of a broken connection.
                await WriteLineAsync(tls, new OkMessage(false), token).ConfigureAwait(false);
                return;
            }
            if (_waiting >= MaxWaitingOffers) return;
            var wait = offer.Text is null ? OfferTimeout : TextTimeout;
            if (offer.Text is null)
            {
                // File offers get their expiry and reserve function here. Text offers already
                // received ExpiresAt in ParseOffer.
                offer.ExpiresAt = DateTimeOffset.UtcNow + OfferTimeout;
                offer.Reserve = _reserve;
            }
            // Extends the connection deadline to cover the whole decision wait plus 30 s, so the
            // link is not cut while the user decides.
            timeout.CancelAfter(wait + IdleTimeout);
            Interlocked.Increment(ref _waiting);
            bool accepted;
            // Handlers see the offer before the wait begins. The decrement in finally keeps the
            // count right even if a handler throws.
            try { OfferReceived?.Invoke(offer); accepted = await offer.WaitAsync(wait, token).ConfigureAwait(false); }
            finally { Interlocked.Decrement(ref _waiting); }
            // The sender starts streaming file bytes only after reading this reply.
            await WriteLineAsync(tls, new OkMessage(accepted), token).ConfigureAwait(false);
            // Text offers and declined offers end after the single reply.
            if (!accepted || offer.Text is not null) return;
            // Completes the offer with the saved paths, then sends the final ok that SendAsync
            // turns into Delivered.
            offer.Complete(await ReceiveFilesAsync(tls, offer, timeout).ConfigureAwait(false));
            await WriteLineAsync(tls, new OkMessage(true), token).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is AuthenticationException or IOException or JsonException or SocketException or OperationCanceledException) { _log.Warn("LAN exchange failed", ex); }
        // An offer that ends any other way completes with nothing saved, so AcceptAsync never hangs.
        finally { offer?.Complete([]); tls?.Dispose(); }
    }

    /// <summary>
    /// Reads the files back to back in offer order, each exactly its announced size. For sizes 10
    /// and 5, the first 10 bytes go to the first file and the next 5 to the second. The done count
    /// runs across all files.
    /// </summary>
    private async Task<IReadOnlyList<string>> ReceiveFilesAsync(Stream input, LanFileOffer offer, CancellationTokenSource idle)
    {
        var saved = new List<string>();
        var buffer = ArrayPool<byte>.Shared.Rent(ChunkBytes);
        string? partial = null;
        long done = 0;
        try
        {
            foreach (var file in offer.Files)
            {
                var target = (offer.Reserve ?? _reserve)(file.Name);
                // Data goes to a .part file, so an unfinished file never appears under its final
                // name.
                partial = target + ".part";
                // CreateNew throws instead of overwriting if the .part file already exists.
                await using (var output = new FileStream(partial, FileMode.CreateNew, FileAccess.Write, FileShare.None, ChunkBytes, true))
                {
                    var left = file.Size;
                    while (left > 0)
                    {
                        idle.CancelAfter(IdleTimeout);
                        var read = await input.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, left)), idle.Token).ConfigureAwait(false);
                        if (read == 0) throw new EndOfStreamException();
                        await output.WriteAsync(buffer.AsMemory(0, read), idle.Token).ConfigureAwait(false);
                        left -= read; done += read; offer.Report(done);
                    }
                }
                // If something created the target while it was downloading, a new name is
                // reserved, since File.Move without overwrite would throw.
                if (File.Exists(target)) target = (offer.Reserve ?? _reserve)(file.Name);
                // Clearing partial stops the catch block from deleting a file that was already
                // moved.
                File.Move(partial, target); partial = null; MarkOfTheWeb.Apply(target); saved.Add(target);
            }
            return saved;
        }
        catch
        {
            // Only the unfinished file is deleted. Files already moved stay, a failed delete is
            // ignored, and the original exception is rethrown.
            if (partial is not null) try { File.Delete(partial); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            throw;
        }
        finally { ArrayPool<byte>.Shared.Return(buffer); }
    }

    /// <summary>
    /// Returns null for any offer that is malformed, has the wrong version or breaks a limit.
    /// Otherwise it builds either a text offer or a file offer with cleaned names.
    /// </summary>
    internal static LanFileOffer? ParseOffer(byte[] line)
    {
        OfferMessage? message;
        try { message = JsonSerializer.Deserialize<OfferMessage>(line, Json); } catch (JsonException) { return null; }
        // An empty sanitized name is shown as "LAN".
        var sender = DisplayNames.Sanitize(message?.Name ?? string.Empty);
        if (message is not { V: 1 }) return null;
        // Text messages have no files; everything else needs at
        // least one.
        if (message.Text is { Length: > 0 and <= MaxTextChars } text && message.Files?.Count == 0)
            return new LanFileOffer(sender.Length > 0 ? sender : "LAN", [], false)
                { SenderAvatar = AvatarId(message.Avatar), Text = text, ExpiresAt = DateTimeOffset.UtcNow + TextTimeout };
        // A file offer needs no text and between 1 and 100 files.
        if (message is not { V: 1, Text: null } ||
            message.Files is not { Count: > 0 and <= MaxFiles } files) return null;
        var safe = new List<LanFile>(files.Count);
        foreach (var file in files)
        {
            // Keeps only the last path segment, so "a/b\c.txt " becomes "c.txt" and no directory
            // part reaches reserve.
            var fileName = file?.Name is { } raw
                ? DisplayNames.WithoutFormatCharacters(raw).Split('/', '\\').Last().Trim()
                : string.Empty;
            // One bad entry rejects the whole offer.
            if (file is null || fileName.Length is > 255 or 0 || fileName is "." or ".." ||
                file.Size < 0 || file.Size > MaxFileBytes)
                return null;
            safe.Add(new LanFile(fileName, file.Size));
        }
        return new LanFileOffer(sender.Length > 0 ? sender : "LAN", safe, false)
            { SenderAvatar = AvatarId(message.Avatar) };
    }

    /// <summary>
    /// Accepts 1 to 36 characters: a leading letter or digit, then letters, digits, dot, underscore
    /// or hyphen. "a.b-c" passes and ".x" gives null. The length test runs before the regex.
    /// </summary>
    internal static string? AvatarId(string? value)
        => value is { Length: <= 36 } && System.Text.RegularExpressions.Regex.IsMatch(value, @"^[A-Za-z0-9][A-Za-z0-9._-]{0,35}$") ? value : null;

    /// <summary>
    /// Port, certificate hash and avatar are read each time a beacon is built, so later Avatar
    /// changes are advertised.
    /// </summary>
    private byte[] Beacon(bool bye = false) => JsonSerializer.SerializeToUtf8Bytes(
        new BeaconMessage(BeaconApp, 1, _id, _name, Port, bye, CertificateHash, Avatar), Json);
    /// <summary>
    /// Senders compare this hash with the certificate presented during the TLS handshake.
    /// </summary>
    internal string? CertificateHash => _certificate is null ? null : Hash(_certificate);
    private static string Hash(X509Certificate certificate) => certificate.GetCertHashString(HashAlgorithmName.SHA256);

    /// <summary>
    /// The beacon is sent only while receiving is on. Pruning runs anyway, so the peer list keeps
    /// expiring entries.
    /// </summary>
    private async Task BeaconLoopAsync(UdpClient udp, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            if (_receiving) await BroadcastAsync(udp, Beacon()).ConfigureAwait(false);
            Prune();
            try { await Task.Delay(BeaconEvery, token).ConfigureAwait(false); } catch (OperationCanceledException) { break; }
        }
    }

    /// <summary>
    /// Failures are ignored per target, so one bad interface does not stop the others.
    /// </summary>
    private async Task BroadcastAsync(UdpClient udp, byte[] payload)
    {
        foreach (var target in BroadcastTargets())
        {
            try { await udp.SendAsync(payload, new IPEndPoint(target, _beaconPort)).ConfigureAwait(false); }
            catch (Exception ex) when (ex is SocketException or ObjectDisposedException) { }
        }
    }

    private async Task ListenBeaconsAsync(UdpClient udp, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            UdpReceiveResult packet;
            try { packet = await udp.ReceiveAsync(token).ConfigureAwait(false); }
            catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException) { break; }
            catch (SocketException) { continue; }
            var beacon = ParseBeacon(packet.Buffer);
            // Beacons carrying this instance's own id come back through broadcast and are skipped.
            if (beacon is not null && beacon.Id != _id)
                Seen(beacon, packet.RemoteEndPoint.Address);
        }
    }

    internal static BeaconMessage? ParseBeacon(byte[] datagram)
    {
        try
        {
            var parsed = JsonSerializer.Deserialize<BeaconMessage>(datagram, Json);
            // Requires the app tag, version 1, a valid port and an id of 1 to 64 characters. Only
            // the name is rewritten.
            return parsed is { App: BeaconApp, V: 1, Port: > 0 and <= 65535, Id.Length: > 0 and <= 64 } b
                ? b with { Name = DisplayNames.Sanitize(b.Name) } : null;
        }
        catch (JsonException) { return null; }
    }

    internal void Seen(BeaconMessage beacon, IPAddress address)
    {
        bool changed;
        lock (_peers)
        {
            var existing = _peers.TryGetValue(beacon.Id, out var current) ? current.Peer : null;
            // A beacon reusing a known id from another address or with another certificate hash
            // changes nothing, not even through bye.
            if (existing is not null && (!existing.EndPoint.Address.Equals(address) || existing.CertHash != beacon.Cert))
                return;
            if (beacon.Bye)
                changed = _peers.Remove(beacon.Id);
            else
            {
                var peer = new LanPeer(
                    beacon.Id,
                    beacon.Name.Length == 0 ? address.ToString() : beacon.Name,
                    new IPEndPoint(address, beacon.Port),
                    beacon.Cert, AvatarId(beacon.Avatar));
                // Compared with the previous entry, so a repeated beacon only refreshes the seen
                // time.
                changed = existing != peer;
                _peers[beacon.Id] = (peer, DateTime.UtcNow);
            }
        }
        // Raised after the lock is released.
        if (changed) PeersChanged?.Invoke();
    }

    private void Prune()
    {
        int removed;
        lock (_peers)
        {
            // An entry last seen 8 s ago exceeds the 7 s timeout and is removed.
            var old = _peers.Where(p => DateTime.UtcNow - p.Value.Seen > PeerTimeout).Select(p => p.Key).ToList();
            old.ForEach(id => _peers.Remove(id));
            removed = old.Count;
        }
        if (removed > 0) PeersChanged?.Invoke();
    }

    private static IEnumerable<IPAddress> BroadcastTargets()
    {
        // Starts with the limited broadcast address, so there is still one target if interface
        // lookup fails. The set removes duplicate subnet addresses.
        var targets = new HashSet<IPAddress> { IPAddress.Broadcast };
        try
        {
            foreach (var network in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (network.OperationalStatus != OperationalStatus.Up) continue;
                if (network.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                foreach (var address in network.GetIPProperties().UnicastAddresses)
                    if (LanAddressProvider.IsPrivateIPv4(address.Address))
                        targets.Add(SubnetBroadcast(address.Address, address.IPv4Mask));
            }
        }
        catch (NetworkInformationException) { }
        return targets;
    }

    internal static IPAddress SubnetBroadcast(IPAddress address, IPAddress mask)
    {
        var a = address.GetAddressBytes(); var m = mask.GetAddressBytes();
        for (var i = 0; i < a.Length; i++) a[i] |= (byte)~m[i];
        return new IPAddress(a);
    }

    /// <summary>
    /// The usual chain and name checks are replaced by the callback. The connection succeeds only
    /// if the server's SHA-256 hash equals the one from the peer's beacon, so a peer without a hash
    /// can never be reached. The fixed TargetHost does not have to match.
    /// </summary>
    private static async Task<SslStream> ConnectAsync(LanPeer peer, CancellationToken token)
    {
        var client = new TcpClient(AddressFamily.InterNetwork);
        try
        {
            await client.ConnectAsync(peer.EndPoint, token).ConfigureAwait(false);
            var tls = new SslStream(client.GetStream(), false);
            await tls.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
            {
                TargetHost = "melderio.local",
                RemoteCertificateValidationCallback = (_, cert, _, _) => peer.CertHash is { Length: > 0 } pinned &&
                    cert is not null && string.Equals(Hash(cert), pinned, StringComparison.OrdinalIgnoreCase)
            }, token).ConfigureAwait(false);
            return tls;
        }
        catch { client.Dispose(); throw; }
    }

    private static TcpListener Listen(int port)
    {
        try
        {
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start(); return listener;
        }
        catch (SocketException) when (port != 0)
        {
            var fallback = new TcpListener(IPAddress.Any, 0);
            fallback.Start(); return fallback;
        }
    }

    /// <summary>
    /// Makes a fresh P-256 self-signed certificate, valid from one day ago for one year. Its hash
    /// changes on each Start and reaches peers through beacons. The PKCS#12 round trip gives
    /// SslStream a certificate with a usable private key.
    /// </summary>
    private static X509Certificate2 CreateCertificate()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var req = new CertificateRequest("CN=MeldeRio pairing", key, HashAlgorithmName.SHA256);
        using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null,
            X509KeyStorageFlags.DefaultKeySet);
    }

    private static async Task WriteLineAsync<T>(Stream stream, T message, CancellationToken token)
    {
        // System.Text.Json escapes control characters and does not indent by default, so the
        // payload holds no raw newline and the newline marks the end.
        var payload = JsonSerializer.SerializeToUtf8Bytes(message, Json);
        await stream.WriteAsync(payload, token).ConfigureAwait(false);
        await stream.WriteAsync("\n"u8.ToArray(), token).ConfigureAwait(false);
        // Flushing makes sure the peer gets the whole line before this side waits for a reply.
        await stream.FlushAsync(token).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads one byte at a time so nothing past the newline is consumed; on the receiver, file
    /// bytes follow on the same stream. A closed stream throws EndOfStreamException, and 64 KiB
    /// without a newline throws InvalidDataException.
    /// </summary>
    private static async Task<byte[]> ReadLineAsync(Stream stream, CancellationToken token)
    {
        using var line = new MemoryStream(); var one = new byte[1];
        while (true)
        {
            if (await stream.ReadAsync(one, token).ConfigureAwait(false) == 0) throw new EndOfStreamException();
            if (one[0] == 10) return line.ToArray();
            if (line.Length >= MaxLine) throw new InvalidDataException("LAN line is too long");
            line.WriteByte(one[0]);
        }
    }

    /// <summary>
    /// True only for ok true. A JSON null or ok false gives false, and text that is not JSON
    /// throws.
    /// </summary>
    private static bool ReadOk(byte[] line) => JsonSerializer.Deserialize<OkMessage>(line, Json)?.Ok == true;

    /// <summary>
    /// Wire shapes. Web defaults name the properties "app", "v", "id" and so on.
    /// </summary>
    internal sealed record BeaconMessage(
        string App, int V, string Id, string Name, int Port, bool Bye, string? Cert = null, string? Avatar = null);
    private sealed record OfferMessage(
        int V, string Name, List<LanFile> Files, string? Avatar = null, string? Text = null);
    private sealed record OkMessage(bool Ok);
}

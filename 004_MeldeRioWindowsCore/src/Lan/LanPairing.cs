using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MeldeRio.Windows.Core.Protocol;

namespace MeldeRio.Windows.Core.Lan;

/// <summary>
/// Constants of the LAN pairing and sync protocol.
/// </summary>
public static class LanProtocol
{
    /// <summary>
    /// mDNS/DNS-SD service type. The listener registers an instance whose name is
    /// derived from the pairing (see <see cref="LanCrypto.BonjourInstanceName"/>).
    /// </summary>
    public const string ServiceType = "_melderio._tcp";

    /// <summary>The mode of a LAN QR payload.</summary>
    public const string QrMode = "lan";

    /// <summary>Default TCP port.</summary>
    public const int DefaultPort = 47291;

    /// <summary>
    /// Wrong claim secrets after which a pairing is retired.
    /// </summary>
    public const int MaxWrongClaimSecrets = 5;

    /// <summary>Receiver-side bound on the whole handshake before Ready.</summary>
    public static readonly TimeSpan HandshakeTimeout = TimeSpan.FromSeconds(10);

    /// <summary>A connection that sends nothing for this long after handshake completion is
    /// considered dead.</summary>
    public static readonly TimeSpan DeadAfter = TimeSpan.FromSeconds(30);

    /// <summary>A pairing code is not usable after this long, whatever else is still true.
    /// The codes themselves carry the absolute ExpiresAt.</summary>
    public static readonly TimeSpan PairingLifetime = TimeSpan.FromSeconds(120);

    /// <summary>Size of every handshake nonce.</summary>
    public const int NonceLength = 32;

    /// <summary>
    /// The QR and Bonjour host lists carry at most four hosts, which is how a VPN
    /// path and a Wi-Fi path coexist.
    /// </summary>
    public const int MaxHosts = 4;

    /// <summary>Concurrent unauthenticated connection cap enforced by the listener.</summary>
    public const int MaxPendingConnections = 8;

    /// <summary>Frames must be at most 512 KiB.</summary>
    public const int MaxFrameBytes = 512 * 1024;

    /// <summary>HKDF-SHA256 info for every authenticator on a LAN connection: <c>AcceptedMac</c>,
    /// the two handshake MACs, and anything after Ready.</summary>
    internal const string AuthKeyInfo = "melderio-lan-auth-key-v1";

    /// <summary>UTF-8 domain separator for the Bonjour instance name.</summary>
    internal const string BonjourLabel = "melderio-lan-bonjour-v1|";
}

/// <summary>
/// LAN cryptography: the HKDF derivation of the authenticator key, the three HMAC constructions,
/// and the Bonjour instance name.
/// </summary>
public static class LanCrypto
{
    /// <summary>
    /// <c>auth_key = HKDF-Expand-SHA256(content_key, info="melderio-lan-auth-key-v1")</c> with a
    /// 32-byte output.
    /// </summary>
    public static byte[] DeriveAuthKey(ReadOnlySpan<byte> contentKey)
    {
        // Only a 32-byte content key is accepted; any other length throws before derivation.
        if (contentKey.Length != ProtocolConstants.SymmetricKeyLength)
            throw new CryptographicException("The LAN authenticator key must be derived from a 32-byte content key.");
        // Expand only, with no Extract step: the content key itself serves as the pseudorandom
        // key. The info string is part of the wire contract; changing it changes every MAC on a
        // LAN connection.
        return HKDF.Expand(HashAlgorithmName.SHA256, contentKey.ToArray(), 32,
            Encoding.UTF8.GetBytes(LanProtocol.AuthKeyInfo));
    }

    /// <summary>
    /// <c>AcceptedMac</c> is <c>HMAC-SHA256(auth_key, "AcceptedMac\n" + pair_id + "\n" +
    /// sender_device_id)</c>. The exact sender identifier is bound into it.
    /// </summary>
    public static byte[] AcceptedMac(ReadOnlySpan<byte> authKey, string pairId, string senderDeviceId)
        => Mac(authKey, $"{LanMacLabels.LanAccepted}\n{pairId}\n{senderDeviceId}");

    /// <summary>SrvMac = HMAC-SHA256(auth_key, "ServerHello\n" + pair_id + "\n" + base64url(client_nonce)
    /// + "\n" + base64url(server_nonce)). Nonces bind in their wire (base64url) form.</summary>
    public static byte[] ServerMac(ReadOnlySpan<byte> authKey, string pairId, ReadOnlySpan<byte> clientNonce, ReadOnlySpan<byte> serverNonce)
        => Mac(authKey, $"{LanMacLabels.LanServerHello}\n{pairId}\n{Base64Url.Encode(clientNonce)}\n{Base64Url.Encode(serverNonce)}");

    /// <summary>CliMac = HMAC-SHA256(auth_key, "ClientReady\n" + pair_id + "\n" + base64url(client_nonce)
    /// + "\n" + base64url(server_nonce)). Identical to <see cref="ServerMac"/> except
    /// the domain string names the sender as the producer.</summary>
    public static byte[] ClientMac(ReadOnlySpan<byte> authKey, string pairId, ReadOnlySpan<byte> clientNonce, ReadOnlySpan<byte> serverNonce)
        => Mac(authKey, $"{LanMacLabels.LanClientReady}\n{pairId}\n{Base64Url.Encode(clientNonce)}\n{Base64Url.Encode(serverNonce)}");

    /// <summary>
    /// Constant-time comparison for every authenticator above. A wrong-length value is simply
    /// unequal; lengths are public, the bytes never are early-exited on.
    /// </summary>
    public static bool Equal(ReadOnlySpan<byte> expected, ReadOnlySpan<byte> actual)
        => expected.Length == actual.Length && CryptographicOperations.FixedTimeEquals(expected, actual);

    /// <summary>
    /// Bonjour instance name: <c>melderio-lan-bonjour-v1|</c> + the first 12 characters of the
    /// unpadded base64url encoding of <c>SHA-256("melderio-lan-bonjour-v1|" + pair_id)</c>.
    /// The label is not secret and carries neither account nor device identity; it
    /// stays inside DNS-SD's 63-byte instance limit.
    /// </summary>
    public static string BonjourInstanceName(string pairId)
        => LanProtocol.BonjourLabel + Base64Url.Encode(SHA256.HashData(Encoding.UTF8.GetBytes(LanProtocol.BonjourLabel + pairId))).Substring(0, 12);

    /// <summary>32 random bytes for a handshake nonce.</summary>
    public static byte[] RandomNonce() => RandomNumberGenerator.GetBytes(LanProtocol.NonceLength);

    /// <summary>Lines join with a single LF and carry no trailing newline.</summary>
    private static byte[] Mac(ReadOnlySpan<byte> authKey, params string[] lines)
        => HMACSHA256.HashData(authKey, Encoding.UTF8.GetBytes(string.Join('\n', lines)));
}

/// <summary>
/// The LAN pairing code: a QR payload and the Bonjour TXT record completing the
/// same pairing share the same modelling object.
/// </summary>
public sealed record LanQrPayload(
    string PairId,
    string ReceiverDeviceId,
    IReadOnlyList<string> Hosts,
    string HostName,
    int Port,
    string ClaimSecret,
    byte[] PairingKey,
    byte[] ReceiverPublicKey,
    string DisplayName,
    DateTimeOffset ExpiresAt) : IPairingCode
{
    /// <summary>The compact version-1 payload; string fields are emitted as-is and
    /// validated by <see cref="FromJson"/> on the receiving side.</summary>
    public string ToJson()
    {
        using var buffer = new MemoryStream();
        // The writer must be disposed, and so flushed, before ToArray reads the buffer.
        using (var json = new Utf8JsonWriter(buffer)) // compact: the wire format is compact by design
        {
            json.WriteStartObject();
            // FromJson accepts version 1 only, so this number and the field set must change
            // together.
            json.WriteNumber(LanFieldNames.Version, 1);
            json.WriteString(LanFieldNames.Mode, LanProtocol.QrMode);
            json.WriteString(LanFieldNames.PairId, PairId);
            json.WriteString(LanFieldNames.ReceiverDeviceId, ReceiverDeviceId);
            json.WriteStartArray(LanFieldNames.Hosts);
            // Hosts are written as given. FromJson accepts 1 to MaxHosts entries, so a list
            // outside that range produces a code the parser rejects.
            foreach (var host in Hosts)
                json.WriteStringValue(host);
            json.WriteEndArray();
            json.WriteString(LanFieldNames.HostName, HostName);
            json.WriteNumber(LanFieldNames.Port, Port);
            json.WriteString(LanFieldNames.ClaimSecret, ClaimSecret);
            // Keys are written as base64url; FromJson requires them to decode to 32 and 65 bytes
            // respectively.
            json.WriteString(LanFieldNames.PairingKey, Base64Url.Encode(PairingKey));
            json.WriteString(LanFieldNames.ReceiverPublicKey, Base64Url.Encode(ReceiverPublicKey));
            json.WriteString(LanFieldNames.DisplayName, DisplayName);
            // Whole Unix seconds: the fraction is dropped, so an ExpiresAt of x.9 s reads back as
            // x s, up to one second earlier.
            json.WriteNumber(LanFieldNames.ExpiresAt, ExpiresAt.ToUnixTimeSeconds());
            json.WriteEndObject();
        }
        return Encoding.UTF8.GetString(buffer.ToArray());
    }

    /// <summary>
    /// Parses a version-1 QR payload. Version, mode, the host-list bounds, the port
    /// range and the decoded key lengths are all checked.
    /// </summary>
    public static LanQrPayload FromJson(string json)
    {
        using var document = JsonFields.Parse(Encoding.UTF8.GetBytes(json));
        var root = document.RootElement;

        // Version and mode are checked first, so a payload of another version or mode fails as
        // InvalidPairingPayload before any other field is read.
        if (JsonFields.GetInt64(root, LanFieldNames.Version) != 1
            || JsonFields.GetString(root, LanFieldNames.Mode) != LanProtocol.QrMode)
            throw new ProtocolException(ProtocolError.InvalidPairingPayload);
        if (!root.TryGetProperty(LanFieldNames.Hosts, out var hostsElement) || hostsElement.ValueKind != JsonValueKind.Array)
            throw new ProtocolException(ProtocolError.InvalidPairingPayload);
        // Every element must be a JSON string; a single number or null rejects the whole payload.
        // Order and duplicates are kept as sent.
        var hosts = hostsElement.EnumerateArray().Select(h =>
        {
            if (h.ValueKind != JsonValueKind.String)
                throw new ProtocolException(ProtocolError.InvalidPairingPayload);
            // The null-forgiving operator holds because the element's kind was checked to be
            // String just above.
            return h.GetString()!;
        }).ToList();
        // The port is read as a 64-bit value, so 70000 or -1 reaches the range check below instead
        // of wrapping; after that check the int cast cannot truncate.
        var port = JsonFields.GetInt64(root, LanFieldNames.Port);
        // Bounds are inclusive: 1 to 4 hosts and ports 1 to 65535. An empty list or port 0 fails.
        if (hosts.Count is < 1 or > LanProtocol.MaxHosts || port is < 1 or > 65535)
            throw new ProtocolException(ProtocolError.InvalidPairingPayload);

        // The display name is the only field sanitised; identifiers go through GetIdentifier and
        // the other strings are taken as sent. ExpiresAt is only converted here, not compared with
        // the clock.
        return new LanQrPayload(
            JsonFields.GetIdentifier(root, LanFieldNames.PairId),
            JsonFields.GetIdentifier(root, LanFieldNames.ReceiverDeviceId),
            hosts,
            JsonFields.GetString(root, LanFieldNames.HostName),
            (int)port,
            JsonFields.GetString(root, LanFieldNames.ClaimSecret),
            Base64Url.Decode(JsonFields.GetString(root, LanFieldNames.PairingKey), LanFieldNames.PairingKey, ProtocolConstants.PairingKeyLength),
            Base64Url.Decode(JsonFields.GetString(root, LanFieldNames.ReceiverPublicKey), LanFieldNames.ReceiverPublicKey, ProtocolConstants.PublicKeyLength),
            DisplayNames.Sanitize(JsonFields.GetString(root, LanFieldNames.DisplayName)),
            DateTimeOffset.FromUnixTimeSeconds(JsonFields.GetInt64(root, LanFieldNames.ExpiresAt)));
    }
}

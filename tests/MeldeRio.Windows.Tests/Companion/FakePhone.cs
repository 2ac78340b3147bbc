using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MeldeRio.Windows.Core.Crypto;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Protocol;

namespace MeldeRio.Windows.Tests.Companion;

/// <summary>
/// The phone's side of the LAN protocol over a real WebSocket, built from Core's own crypto helpers.
/// </summary>
internal sealed class FakePhone(LanQrPayload qr) : IAsyncDisposable
{
    public const string DeviceId = "phone-1";
    public const string Name = "Pixel";

    private readonly ECDiffieHellman _key = P256Keys.Generate();
    private ClientWebSocket _socket = new();

    public byte[] ContentKey => PairingCrypto.DeriveContentKey(_key, qr.ReceiverPublicKey, qr.PairId, qr.PairingKey);

    public async Task ConnectAsync()
    {
        _socket.Dispose();
        _socket = new ClientWebSocket();
        await _socket.ConnectAsync(new Uri($"ws://127.0.0.1:{qr.Port}/"), CancellationToken.None);
    }

    public Task SendAsync(string frame) =>
        _socket.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None);

    /// <summary>The next frame, or null once the desktop closes the connection.</summary>
    public async Task<JsonElement?> ReceiveAsync()
    {
        var buffer = new byte[64 * 1024];
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var length = 0;
        WebSocketReceiveResult result;
        do
        {
            // A receive the desktop cancels aborts the socket, so its side may end without a close frame.
            try { result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer, length, buffer.Length - length), timeout.Token); }
            catch (WebSocketException) { return null; }
            if (result.MessageType == WebSocketMessageType.Close) return null;
            length += result.Count;
        } while (!result.EndOfMessage);
        using var document = JsonDocument.Parse(buffer.AsMemory(0, length));
        return document.RootElement.Clone();
    }

    /// <summary>A pair_claim; a wrong secret or pairing key stands in for a phone that did not scan this code.</summary>
    public string Claim(string? claimSecret = null, byte[]? pairingKey = null)
    {
        var publicKey = P256Keys.ExportPublicKeyX963(_key);
        var proof = PairingCrypto.ComputeKeyProof(pairingKey ?? qr.PairingKey,
            PairingCrypto.BuildProofTranscript(qr.PairId, DeviceId, qr.ReceiverPublicKey, publicKey));
        return JsonSerializer.Serialize(new
        {
            type = "pair_claim", pairId = qr.PairId, claimSecret = claimSecret ?? qr.ClaimSecret,
            senderDeviceId = DeviceId, senderPublicKey = Base64Url.Encode(publicKey),
            senderKeyProof = Base64Url.Encode(proof), senderDisplayName = Name,
        });
    }

    /// <summary>hello, challenge (its MAC checked as the phone would), auth; returns the answer to auth.</summary>
    public async Task<JsonElement?> HandshakeAsync()
    {
        var authKey = LanCrypto.DeriveAuthKey(ContentKey);
        var clientNonce = LanCrypto.RandomNonce();
        await SendAsync(JsonSerializer.Serialize(new
        {
            type = "hello", pairId = qr.PairId, senderDeviceId = DeviceId, clientNonce = Base64Url.Encode(clientNonce),
        }));
        var challenge = (await ReceiveAsync())!.Value;
        Assert.Equal("challenge", challenge.GetProperty("type").GetString());
        var serverNonce = Base64Url.Decode(challenge.GetProperty("serverNonce").GetString()!, "serverNonce");
        Assert.Equal(Base64Url.Encode(LanCrypto.ServerMac(authKey, qr.PairId, clientNonce, serverNonce)),
            challenge.GetProperty("serverMac").GetString());
        await SendAsync(JsonSerializer.Serialize(new
        {
            type = "auth",
            clientMac = Base64Url.Encode(LanCrypto.ClientMac(authKey, qr.PairId, clientNonce, serverNonce)),
        }));
        return await ReceiveAsync();
    }

    public string Message(string text)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var envelope = MessageCrypto.Encrypt(ContentKey, qr.PairId, Guid.NewGuid().ToString("N"), DeviceId, now,
            now + 60_000, ClipboardPlaintext.Serialize(text));
        return LanFrameWriter.Message(envelope);
    }

    /// <summary>The text of a message frame from the desktop.</summary>
    public string Read(JsonElement frame) => ClipboardPlaintext.Parse(
        MessageCrypto.Decrypt(ContentKey, ClipboardEnvelope.FromJson(frame.GetProperty("envelope"))));

    public ValueTask DisposeAsync()
    {
        _socket.Dispose();
        _key.Dispose();
        return ValueTask.CompletedTask;
    }
}

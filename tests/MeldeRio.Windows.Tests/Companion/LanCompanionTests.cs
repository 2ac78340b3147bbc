using System.Text.Json;
using MeldeRio.Windows.Core.Companion;
using MeldeRio.Windows.Core.Crypto;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Protocol;
using MeldeRio.Windows.Core.Storage;
using MeldeRio.Windows.Tests.Core;

namespace MeldeRio.Windows.Tests.Companion;

public sealed class LanCompanionTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// ReceiveAsync gives null once the socket closes, so the type is null too.
    /// </summary>
    private static string? Type(JsonElement? frame) => frame?.GetProperty("type").GetString();

    /// <summary>
    /// Leaves the companion in Pairing and the phone connected from the QR, before any claim.
    /// </summary>
    private static async Task<FakePhone> ShowCodeAsync(LanCompanion companion)
    {
        await companion.InitializeAsync(default);
        await companion.StartPairingAsync(default);
        Assert.Equal(CompanionMode.Pairing, companion.Snapshot.Mode);
        // The QR goes through its JSON form, as a phone reading the code would see it.
        var phone = new FakePhone(LanQrPayload.FromJson(companion.Snapshot.PendingQr!.ToJson()));
        await phone.ConnectAsync();
        return phone;
    }

    [Fact]
    public async Task PhonePairsReconnectsAndExchangesClipboardText()
    {
        using var host = new CompanionHost();
        await using var companion = host.Create();
        await using var phone = await ShowCodeAsync(companion);

        await phone.SendAsync(phone.Claim());
        var accepted = (await phone.ReceiveAsync())!.Value;
        Assert.Equal("pair_accepted", Type(accepted));
        var pairId = host.Stored!.PairId;
        // acceptedMac is keyed by the auth key derived from the phone's content key and covers the
        // pair id and device id.
        Assert.Equal(Base64Url.Encode(LanCrypto.AcceptedMac(LanCrypto.DeriveAuthKey(phone.ContentKey), pairId, FakePhone.DeviceId)),
            accepted.GetProperty("acceptedMac").GetString());
        // Pairing ends disconnected; the phone must reconnect and handshake before text can flow.
        Assert.Equal(new CompanionSnapshot(CompanionMode.Paired, ConnectionStatus.Disconnected, FakePhone.Name, null, null, false),
            companion.Snapshot);

        var ready = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        companion.PhoneReady += name => ready.TrySetResult(name);
        await phone.ConnectAsync();
        Assert.Equal("ready", Type(await phone.HandshakeAsync()));
        Assert.Equal(FakePhone.Name, await ready.Task.WaitAsync(Wait));
        Assert.True(companion.CanSendText);

        await phone.SendAsync(phone.Message("from the phone"));
        Assert.Equal("from the phone", await host.Clipboard.Task.WaitAsync(Wait));
        // The companion answers an applied message with its status.
        Assert.Equal("applied", (await phone.ReceiveAsync())!.Value.GetProperty("status").GetString());

        Assert.True(await companion.SendTextAsync("from the desktop", default));
        var message = (await phone.ReceiveAsync())!.Value;
        Assert.Equal("message", Type(message));
        Assert.Equal("from the desktop", phone.Read(message));

        await companion.UnpairAsync(default);
        Assert.Equal("unpaired", Type(await phone.ReceiveAsync()));
        // Unpairing tells the phone, then removes the stored pairing.
        Assert.Null(host.Stored);
        Assert.Equal(CompanionMode.Unpaired, companion.Snapshot.Mode);
    }

    [Fact]
    public async Task PairingOutlivesARestartUnlessItsFileIsChanged()
    {
        using var host = new CompanionHost();
        await using (var companion = host.Create())
        {
            await using var phone = await ShowCodeAsync(companion);
            await phone.SendAsync(phone.Claim());
            Assert.Equal("pair_accepted", Type(await phone.ReceiveAsync()));
        }

        await using var restarted = host.Create();
        await restarted.InitializeAsync(default);
        Assert.Equal(CompanionMode.Paired, restarted.Snapshot.Mode);
        Assert.Equal(FakePhone.Name, restarted.Snapshot.PairedDeviceName);

        // A pairing file changed on disk is not loaded; the restart comes up unpaired.
        host.Damage(LocalFiles.LanPairingFileName);
        await using var damaged = host.Create();
        await damaged.InitializeAsync(default);
        Assert.Equal(CompanionMode.Unpaired, damaged.Snapshot.Mode);
    }

    [Fact]
    public async Task PairingWithNoLanAddressIsRefused()
    {
        // With no LAN host address, starting to pair throws and leaves no pending QR.
        using var host = new CompanionHost { Hosts = [] };
        await using var companion = host.Create();

        await Assert.ThrowsAsync<LanUnavailableException>(() => companion.StartPairingAsync(default));
        Assert.Equal(CompanionMode.Unpaired, companion.Snapshot.Mode);
        Assert.Null(companion.Snapshot.PendingQr);
    }

    [Theory]
    [InlineData("proof", PairingFailure.VerificationFailed, "verification_failed")]
    [InlineData("secret", PairingFailure.VerificationFailed, "verification_failed")]
    [InlineData("expired", PairingFailure.Expired, "expired")]
    public async Task BadClaimIsRejectedAndRetiresTheCode(string fault, PairingFailure failure, string reason)
    {
        using var host = new CompanionHost();
        await using var companion = host.Create();
        var failed = new TaskCompletionSource<PairingFailure>(TaskCreationOptions.RunContinuationsAsynchronously);
        companion.PairingFailed += f => failed.TrySetResult(f);
        await using var phone = await ShowCodeAsync(companion);
        // Moves the companion's clock past the code's lifetime before the claim arrives.
        if (fault == "expired") host.Shift = LanProtocol.PairingLifetime + TimeSpan.FromSeconds(1);

        // Wrong claim secrets are tolerated up to the limit, then the code is retired.
        var attempts = fault == "secret" ? LanProtocol.MaxWrongClaimSecrets : 1;
        for (var i = 0; i < attempts; i++)
        {
            // A rejection ends the link, so each later try reconnects first.
            if (i > 0) await phone.ConnectAsync();
            // PairingFailed must not fire before the last allowed attempt.
            Assert.False(failed.Task.IsCompleted);
            await phone.SendAsync(fault switch
            {
                "proof" => phone.Claim(pairingKey: PairingCrypto.GeneratePairingKey()),
                "secret" => phone.Claim(claimSecret: "wrong"),
                _ => phone.Claim(),
            });
            var rejected = await phone.ReceiveAsync();
            Assert.Equal("pair_rejected", Type(rejected));
            Assert.Equal(reason, rejected!.Value.GetProperty("reason").GetString());
        }

        Assert.Equal(failure, await failed.Task.WaitAsync(Wait));
        Assert.Null(host.Stored);
        // The failure stays in the snapshot after the code is retired.
        Assert.Equal(new CompanionSnapshot(CompanionMode.Unpaired, ConnectionStatus.Disconnected, null, null, failure, false),
            companion.Snapshot);
    }

    [Fact]
    public async Task SilentLinkIsDropped()
    {
        using var host = new CompanionHost();
        // Half a second of silence counts as dead, to keep the test short.
        await using var companion = host.Create(deadAfter: TimeSpan.FromMilliseconds(500));
        await using var phone = await ShowCodeAsync(companion);
        await phone.SendAsync(phone.Claim());
        Assert.Equal("pair_accepted", Type(await phone.ReceiveAsync()));
        Assert.Equal("ready", Type(await phone.HandshakeAsync()));

        // The ping is answered; the silence after it drops the link.
        await phone.SendAsync("""{"type":"ping"}""");
        Assert.Equal("pong", Type(await phone.ReceiveAsync()));
        Assert.Null(await phone.ReceiveAsync());
        // The socket is aborted as the silence ends, so the phone may see the close before the snapshot changes.
        await Eventually.True(() => companion.Snapshot.Connection == ConnectionStatus.Disconnected);
        Assert.False(companion.CanSendText);
        Assert.Equal(CompanionMode.Paired, companion.Snapshot.Mode);
    }
}

using System.Net;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Lan;

namespace MeldeRio.Windows.Tests.Core;

/// <summary>Two services on loopback; discovery is off (beaconPort 0), so the peer is built by hand.</summary>
public class LanFileServiceTests : IAsyncLifetime
{
    readonly string _inbox = Directory.CreateTempSubdirectory("lan-in").FullName;
    LanFileService _receiver = null!, _sender = null!;
    LanPeer _peer = null!;

    public Task InitializeAsync()
    {
        // Port 0 lets the OS pick a free port; beaconPort 0 turns discovery off.
        _receiver = new LanFileService("Desk", name => Path.Combine(_inbox, name), NullCompanionLog.Instance, beaconPort: 0, port: 0);
        // The sender's path resolver throws, which proves the sender never saves a file.
        _sender = new LanFileService("Laptop", name => throw new InvalidOperationException(), NullCompanionLog.Instance, beaconPort: 0, port: 0);
        _receiver.Start();
        _sender.Start();
        // The peer uses the receiver's actual port and its certificate hash, and the sender checks
        // the receiver against that hash.
        _peer = new LanPeer("desk", "Desk", new IPEndPoint(IPAddress.Loopback, _receiver.Port), _receiver.CertificateHash);
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        await _sender.DisposeAsync();
        await _receiver.DisposeAsync();
    }

    [Fact]
    public async Task File_IsSavedAndAcceptCompletesWithItsPath()
    {
        var source = Path.Combine(Directory.CreateTempSubdirectory("lan-out").FullName, "notes.txt");
        File.WriteAllText(source, "hello over the LAN");
        Task<IReadOnlyList<string>>? accepted = null;
        // AcceptAsync is called inside the handler; its task is kept and awaited after the send
        // returns.
        _receiver.OfferReceived += offer => accepted = offer.AcceptAsync();

        var result = await _sender.SendAsync(_peer, [source], null, default);

        Assert.Equal(LanSendResult.Delivered, result);
        var saved = Assert.Single(await accepted!.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(Path.Combine(_inbox, "notes.txt"), saved);
        Assert.Equal("hello over the LAN", File.ReadAllText(saved));
        Assert.Single(Directory.GetFiles(_inbox));
    }

    [Fact]
    public async Task Text_ReachesTheReceiversOffer()
    {
        LanFileOffer? received = null;
        _receiver.OfferReceived += offer => { received = offer; _ = offer.AcceptAsync(); };

        var result = await _sender.SendTextAsync(_peer, "a link to share");

        Assert.Equal(LanSendResult.Delivered, result);
        Assert.Equal("a link to share", received?.Text);
        Assert.Equal("Laptop", received?.SenderName);
    }

    [Fact]
    public async Task DeclinedOffer_IsDeclinedAndSavesNothing()
    {
        var source = Path.Combine(Directory.CreateTempSubdirectory("lan-out").FullName, "a.bin");
        File.WriteAllBytes(source, [1, 2, 3]);
        _receiver.OfferReceived += offer => offer.Decline();

        Assert.Equal(LanSendResult.Declined, await _sender.SendAsync(_peer, [source], null, default));
        Assert.Empty(Directory.GetFiles(_inbox));
    }

    [Fact]
    public async Task ReceiverWithAnotherCertificate_IsNotSentTo()
    {
        // Any hash other than the receiver's makes the send fail, even though the receiver would
        // accept.
        var impostor = _peer with { CertHash = new string('0', 64) };
        _receiver.OfferReceived += offer => _ = offer.AcceptAsync();

        Assert.Equal(LanSendResult.Failed, await _sender.SendTextAsync(impostor, "secret"));
    }

    [Theory]
    [InlineData("""{"v":1,"name":"X","files":[{"name":"..","size":1}]}""")]
    [InlineData("""{"v":1,"name":"X","files":[]}""")]
    [InlineData("""{"v":2,"name":"X","files":[{"name":"a","size":1}]}""")]
    [InlineData("""{"v":1,"name":"X","files":[{"name":"a","size":-1}]}""")]
    public void BadOffers_AreRejected(string line) =>
        Assert.Null(LanFileService.ParseOffer(System.Text.Encoding.UTF8.GetBytes(line)));

    [Fact]
    public void OfferedPaths_KeepOnlyTheFileName()
    {
        // Directory parts are stripped for both '\' and '/' separators.
        var offer = LanFileService.ParseOffer("""{"v":1,"name":"X","files":[{"name":"..\\..\\evil/run.exe","size":4}]}"""u8.ToArray());
        Assert.Equal("run.exe", Assert.Single(offer!.Files).Name);
    }
}

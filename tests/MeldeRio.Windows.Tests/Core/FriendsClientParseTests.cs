using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.Tests.Core;

public class FriendsClientParseTests
{
    /// <summary>
    /// Each frame carries only the fields its kind needs; a frame missing one of them parses to
    /// null instead (see BadFrames_AreDropped).
    /// </summary>
    [Theory]
    [InlineData("""{"type":"sticker","from":"u1","pet":"cat","face":"wink","at":1765600000000}""", typeof(StickerReceived))]
    [InlineData("""{"type":"opened","from":"u1","at":1765600000000}""", typeof(StoryOpened))]
    [InlineData("""{"type":"status","uid":"u1","status":"away","statusAt":1765600000000,"photo":true}""", typeof(StatusChanged))]
    [InlineData("""{"type":"photocode","state":"uploading","progress":40}""", typeof(PhotoCodeProgress))]
    [InlineData("""{"type":"file","from":"u1","code":"K7P2QX","appId":"a.pdf","size":10,"at":1765600000000}""", typeof(FriendFileOffer))]
    [InlineData("""{"type":"friend","friend":{"from":"u1","appId":"Ann"}}""", typeof(FriendChanged))]
    [InlineData("""{"type":"unfriend","uid":"u1"}""", typeof(FriendRemoved))]
    [InlineData("""{"type":"uncomment","uid":"u1","id":7}""", typeof(CommentRemoved))]
    [InlineData("""{"type":"commentrefused","code":"story_gone","uid":"u1"}""", typeof(CommentRefused))]
    [InlineData("""{"type":"comments","uid":"u1","gone":false,"comments":[]}""", typeof(CommentsLoaded))]
    [InlineData("""{"type":"comment","uid":"u1","comment":{"id":1,"from":"u2","text":"hi","at":1765600000000}}""", typeof(CommentAdded))]
    [InlineData("""{"type":"phone","name":"Pixel"}""", typeof(PhoneSeen))]
    [InlineData("""{"type":"delivered","to":"u1","seen":true}""", typeof(Delivered))]
    [InlineData("""{"type":"active","uids":["u1","u2"]}""", typeof(ActiveFriends))]
    [InlineData("""{"type":"nudge","from":"u1","pet":"dog","at":1765600000000}""", typeof(NudgeReceived))]
    [InlineData("""{"type":"nudgeresult","to":"u1","sent":true,"at":1765600000000,"next":1765603600000}""", typeof(NudgeResult))]
    [InlineData("""{"type":"garden","uid":"u1","garden":{"stage":2,"pace":"goal"}}""", typeof(FriendGardenChanged))]
    [InlineData("""{"type":"visit","uid":"u1","off":true}""", typeof(GardenVisit))]
    [InlineData("""{"type":"gardenstate","uid":"u1","rev":3,"garden":{"plots":[]},"acked":["op1"]}""", typeof(GardenStateReceived))]
    [InlineData("""{"type":"error","code":"ratelimited","to":"u1"}""", typeof(FriendsError))]
    [InlineData("""{"type":"phonesent","code":"K7P2QX","seen":false}""", typeof(PhoneFileSent))]
    [InlineData("""{"type":"inbox","id":"u1","device":"d1","from":"Ann","count":2}""", typeof(PhoneInboxReady))]
    [InlineData("""{"type":"hello"}""", typeof(FriendsHello))]
    public void EachServerKind_BecomesItsMessage(string frame, Type kind) =>
        Assert.IsType(kind, FriendsClient.Parse(frame));

    /// <summary>
    /// Parse returns null rather than throwing for anything it cannot map: text that is not JSON, a
    /// root that is not an object, an unknown type, a missing required field, or a field of the
    /// wrong JSON kind (a string id, an array where an object belongs).
    /// </summary>
    [Theory]
    [InlineData("pong")]
    [InlineData("not json")]
    [InlineData("[1,2]")]
    [InlineData("""{"type":"unknown"}""")]
    [InlineData("""{"type":"sticker","from":"u1"}""")]
    [InlineData("""{"type":"file","code":"K7P2QX","at":1}""")]
    [InlineData("""{"type":"uncomment","uid":"u1","id":"7"}""")]
    [InlineData("""{"type":"friend","friend":[]}""")]
    public void BadFrames_AreDropped(string frame) => Assert.Null(FriendsClient.Parse(frame));

    [Fact]
    public void Hello_CarriesFriendsPendingStickersAndFiles_SkippingBrokenEntries()
    {
        // The second friend has no "from" and the second pending sticker has no "face" or "at";
        // each broken entry is skipped while the rest of the hello still parses.
        var hello = Assert.IsType<FriendsHello>(FriendsClient.Parse("""
            {"type":"hello","status":"here","showActive":true,"phone":true,"phoneName":"Pixel",
             "friends":[{"from":"u1","appId":"Ann","displayName":"u-cat","status":"busy","lastActiveAt":1765600000000,
                         "garden":{"stage":3,"pace":"thirsty"}},{"appId":"no uid"}],
             "pending":{"u1":[{"pet":"cat","face":"wink","at":1765600000000},{"pet":"cat"}]},
             "files":[{"from":"u1","code":"K7P2QX","appId":"a.pdf","size":10,"at":1765600000000,"target":"text"}]}
            """));

        var friend = Assert.Single(hello.Friends);
        Assert.Equal(("u1", "Ann", "u-cat", "busy"), (friend.Uid, friend.Name, friend.Avatar, friend.Status));
        Assert.Equal(new FriendGarden(3, GardenPace.Thirsty), friend.Garden);
        Assert.Equal("wink", Assert.Single(hello.Pending["u1"]).Face);
        var file = Assert.Single(hello.Files);
        // A "target" of "text" is what sets IsText on the file offer.
        Assert.Equal(("u1", "K7P2QX", true), (file.From, file.Code, file.IsText));
        Assert.Equal(("here", true, true, "Pixel"), (hello.Status, hello.ShowActive, hello.Phone, hello.PhoneName));
    }

    [Fact]
    public void Visit_KeepsAWholeGardenOrNone()
    {
        var whole = Assert.IsType<GardenVisit>(FriendsClient.Parse("""
            {"type":"visit","uid":"u1","garden":{"current":1,"pace":"ok","since":"2026-12-01","ground":"doctor",
             "plots":[{"state":"grown","stage":4,"wilt":0},{"state":"seed","stage":0,"wilt":1,"species":"rose"}]}}
            """));
        // One plot lacks its stage and wilt, and the whole garden is dropped rather than just that
        // plot; the visit itself still parses, with a null garden.
        var broken = Assert.IsType<GardenVisit>(FriendsClient.Parse("""
            {"type":"visit","uid":"u1","garden":{"current":1,"pace":"ok","since":"2026-12-01","plots":[{"state":"grown"}]}}
            """));

        Assert.Equal((2, 1, "doctor"), (whole.Garden!.Plots.Count, whole.Garden.Current, whole.Garden.Ground));
        Assert.Null(broken.Garden);
    }

    [Fact]
    public async Task StopRightAfterStart_StopsCleanly()
    {
        // Every connect fails at once, so the client never reaches a server.
        var offline = new HttpClient(new SocketsHttpHandler { ConnectCallback = (_, _) => throw new HttpRequestException("offline") });
        var origin = new Uri("http://127.0.0.1:9/");
        var share = new ShareClient(offline, origin, "key", new MeldeRio.Windows.Core.Storage.LocalFiles(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))), TimeProvider.System);
        var client = new FriendsClient(share, origin, TimeProvider.System);
        // Twenty quick Start/StopAsync rounds must each finish without hanging or throwing, even
        // while a connect attempt may be in flight.
        for (var i = 0; i < 20; i++)
        {
            client.Start();
            await client.StopAsync();
        }
    }
}

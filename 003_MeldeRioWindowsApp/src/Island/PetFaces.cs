/*
 * Loads the pet face bitmaps for each skin from the app's embedded pack resources, caches them,
 * and tracks which skin is currently selected. Select resolves an id to a skin, then builds or
 * reuses that skin's four-face set through the private For, stores it as Current and raises
 * Changed. Sticker decodes single faces only when asked, into its own cache keyed by skin id and
 * face. Every bitmap goes through Read, which decodes it at a fixed height and freezes it.
 */
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Island;

/// 四脸:睡 / 醒 / 开心 / 欢呼。每个皮肤一套图,切换就够了。
internal sealed class PetFaces
{
    /// <summary>
    /// Used in the pack URI so the resources resolve inside this assembly.
    /// </summary>
    private static readonly string AssemblyName = typeof(PetFaces).Assembly.GetName().Name!;

    /// 解码高度:宠位 70%~93%,就是 78~103 设备像素。固定 192 留一倍余量,
    /// 又不拖着 512 像素整张解码。
    private const int DecodeHeight = 192;

    /// <summary>The pet a new user starts with: the first skin.</summary>
    public const string DefaultPet = "dove";

    /// <summary>
    /// Order matters: Skins[0] is the fallback for unknown ids and is also the skin Current starts
    /// with.
    /// </summary>
    public static IReadOnlyList<PetSkin> Skins { get; } =
    [
        // 宝项圈就绾在杯口 137..267 那一圈;再宽就压到嘴。
        new("dove", "宝宝", "Images/Pet/dove/band.png", 0.2, 34.8, 18.6),

        // 钮扣款:绾带是一枚前置在黑领处的扣子。
        // 杯沿 y 是尝试出来的:这夹子要顶着头发扣下去,绾带和头发齐平就会分不清哪条是谁;
        // 再往下顶掉眼睛。
        new("crow", "乌鸦", "Images/Pet/crow/band.png", 4.4, 30.6, 11.6),

        // 知更鸟、红衣主教和宝宝共用同一条绾带和同一组杯口数。
        new("robin", "知更鸟", "Images/Pet/dove/band.png", 0.2, 34.8, 18.6),
        new("cardinal", "红衣主教", "Images/Pet/dove/band.png", 0.2, 34.8, 18.6),

        // 塞伊:白纸卷,绾在耳朵下端(114..146)和鬓角(154..200)之间,
        // 高度算到布丁盖子高光 y≥227;两侧 ≥6px 按头型曲线算。
        new("sei", "塞伊", "Images/Pet/sei/band.png", 3.4, 31.6, 16.7),
    ];

    /// <summary>
    /// Sticker also accepts "hug", which is not in this list.
    /// </summary>
    public static IReadOnlyList<string> StickerFaces { get; } = ["jump", "wave", "peek", "sit", "wink", "love", "cheering", "sleepy"];

    /// <summary>
    /// Keyed by skin id, so each skin's four faces are decoded only once.
    /// </summary>
    private static readonly Dictionary<string, PetFaces> Loaded = new();

    private static readonly Dictionary<(string Id, string Face), ImageSource> Stickers = new();

    private static PetFaces? _current;

    public static PetFaces Current
    {
        // Built lazily on first read; Changed is not raised for this initial load.
        get => _current ??= For(Skins[0]);
        private set => _current = value;
    }

    public static event Action? Changed;
    public PetSkin Skin { get; }
    public ImageSource Neutral { get; }
    public ImageSource Sleepy { get; }
    public ImageSource Happy { get; }
    public ImageSource Cheer { get; }

    /// 宽/高,喂给低 innerH 这个宽度契约。
    public double Aspect { get; }

    private PetFaces(PetSkin skin, BitmapImage neutral, BitmapImage sleepy, BitmapImage happy, BitmapImage cheer)
    {
        Skin = skin;
        Neutral = neutral;
        Sleepy = sleepy;
        Happy = happy;
        Cheer = cheer;
        // The height is fixed at decode and the width scales with it. For example, a 400×512
        // source decodes to 150×192, which gives an aspect of 0.78125.
        Aspect = (double)neutral.PixelWidth / neutral.PixelHeight;
    }

    public static void Select(string id)
    {
        // Unknown ids fall back to the first skin. Record equality compares every field, so robin
        // and cardinal stay distinct despite identical band data.
        var skin = Skins.FirstOrDefault(s => s.Id == id) ?? Skins[0];
        if (Current.Skin == skin) return;
        Current = For(skin);
        Changed?.Invoke();
    }

    /// 设置里选皮肤用的小头像 —— 缩略用中脸,不值得再解一遍高清。
    public static ImageSource Preview(PetSkin skin) => For(skin).Neutral;

    /// 桌面便贴上那只小鸽子。按皮肤和脸缓存,同一张图只解码一次;
    /// 不认识的脸退回中脸。
    public static ImageSource Sticker(string pet, string face)
    {
        var skin = Skins.FirstOrDefault(s => s.Id == pet) ?? Skins[0];
        // Any face that is neither in StickerFaces nor "hug" is replaced with "neutral".
        if (!StickerFaces.Contains(face) && face != "hug") face = "neutral";
        // The key uses the resolved skin id, so unknown pet names share the first skin's entries.
        return Stickers.TryGetValue((skin.Id, face), out var image)
            ? image
            : Stickers[(skin.Id, face)] = Read(skin.Id, face);
    }

    /// 哪张脸 —— 列表上方那只鸽子,和岛上这只用的是同一套心情。
    public ImageSource For(bool asleep, bool happy, bool cheering) =>
        cheering ? Cheer
        : !asleep ? (happy ? Happy : Neutral)
        : Sleepy;

    private static PetFaces For(PetSkin skin)
    {
        if (!Loaded.TryGetValue(skin.Id, out var faces))
        {
            faces = new PetFaces(skin, Read(skin.Id, "neutral"), Read(skin.Id, "sleepy"), Read(skin.Id, "happy"), Read(skin.Id, "cheering"));
            Loaded[skin.Id] = faces;
        }
        return faces;
    }

    private static BitmapImage Read(string folder, string face)
    {
        var image = new BitmapImage();
        image.BeginInit();
        image.UriSource = new Uri($"pack://application:,,,/{AssemblyName};component/Images/Pet/{folder}/{face}.png");
        image.DecodePixelHeight = DecodeHeight;
        // OnLoad reads the whole image during EndInit, so the stream is not needed afterwards and
        // Freeze can succeed. A frozen image is immutable and usable from any thread.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        image.Freeze();
        return image;
    }
}

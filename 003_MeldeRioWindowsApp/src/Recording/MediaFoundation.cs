using System.Runtime.InteropServices;

namespace MeldeRio.Windows.App.Recording;

/// <summary>
/// The few Media Foundation calls the recorder's sink writer needs. NAudio ships the GUIDs and the
/// start-up call but keeps its interfaces to itself, so these are declared here. Slots the recorder never
/// calls are kept as placeholders (<c>_N</c> is vtable slot N) so the ones it does call line up.
/// </summary>
internal static class MediaFoundation
{
    public static readonly Guid FrameSize = new("1652c33d-d6b2-4012-b834-72030849a37d");
    public static readonly Guid FrameRate = new("c459a2e8-3d2c-4e44-b132-fee5156c7bb0");
    public static readonly Guid PixelAspectRatio = new("c6376a1e-8d0a-4027-be45-6d9a0ad39bb6");
    public static readonly Guid InterlaceMode = new("e2724bb8-e676-4806-b4b2-a8d6efb44ccd");
    public static readonly Guid VideoH264 = new("34363248-0000-0010-8000-00aa00389b71");
    public static readonly Guid VideoRgb32 = new("00000016-0000-0010-8000-00aa00389b71");
    /// <summary>MFVideoInterlace_Progressive.</summary>
    public const int Progressive = 2;

    /// <summary>
    /// With PreserveSig false a failing HRESULT is thrown as an exception instead of being
    /// returned, so these methods return void.
    /// </summary>
    [DllImport("mfplat.dll", ExactSpelling = true, PreserveSig = false)]
    public static extern void MFCreateMediaType(out IMFMediaType type);

    [DllImport("mfplat.dll", ExactSpelling = true, PreserveSig = false)]
    public static extern void MFCreateSample(out IMFSample sample);

    [DllImport("mfplat.dll", ExactSpelling = true, PreserveSig = false)]
    public static extern void MFCreateMemoryBuffer(int maxLength, out IMFMediaBuffer buffer);

    /// <summary>
    /// CharSet.Unicode passes the URL as a UTF-16 string, and ExactSpelling stops the runtime from
    /// also looking for names with an A or W suffix.
    /// </summary>
    [DllImport("mfreadwrite.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
    public static extern void MFCreateSinkWriterFromURL(string url, nint byteStream, nint attributes, out IMFSinkWriter writer);

    /// <summary>Two 32-bit values packed the way MF_MT_FRAME_SIZE and MF_MT_FRAME_RATE want them.</summary>
    public static long Pack(int high, int low) => ((long)high << 32) | (uint)low;

    [ComImport, Guid("44ae0fa8-ea31-4109-8d2e-4cae4997c555"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFMediaType
    {
        /// <summary>
        /// Slots 0 to 2 belong to IUnknown, which the runtime supplies for an InterfaceIsIUnknown
        /// interface, so numbering starts at 3. Dropping or reordering any placeholder shifts every
        /// later call onto the wrong native method.
        /// </summary>
        void _3(); void _4(); void _5(); void _6(); void _7(); void _8(); void _9(); void _10(); void _11();
        void _12(); void _13(); void _14(); void _15(); void _16(); void _17(); void _18(); void _19(); void _20();
        /// <summary>
        /// LPStruct passes the Guid by pointer, because the native calls take the key by reference.
        /// </summary>
        void SetUINT32([In, MarshalAs(UnmanagedType.LPStruct)] Guid key, int value);
        void SetUINT64([In, MarshalAs(UnmanagedType.LPStruct)] Guid key, long value);
        void _23();
        void SetGUID([In, MarshalAs(UnmanagedType.LPStruct)] Guid key, [In, MarshalAs(UnmanagedType.LPStruct)] Guid value);
    }

    [ComImport, Guid("c40a00f2-b93a-4d80-ae8c-5a1c634f58e4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFSample
    {
        void _3(); void _4(); void _5(); void _6(); void _7(); void _8(); void _9(); void _10(); void _11();
        void _12(); void _13(); void _14(); void _15(); void _16(); void _17(); void _18(); void _19(); void _20();
        void _21(); void _22(); void _23(); void _24(); void _25(); void _26(); void _27(); void _28(); void _29();
        void _30(); void _31(); void _32(); void _33(); void _34(); void _35();
        void SetSampleTime(long time);
        void _37();
        void SetSampleDuration(long duration);
        void _39(); void _40(); void _41();
        void AddBuffer(IMFMediaBuffer buffer);
    }

    [ComImport, Guid("045fa593-8799-42b8-bc8d-8968c6453507"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFMediaBuffer
    {
        /// <summary>
        /// The pointer from Lock stays valid only until Unlock.
        /// </summary>
        void Lock(out nint buffer, out int maxLength, out int currentLength);
        void Unlock();
        void _5();
        void SetCurrentLength(int length);
    }

    [ComImport, Guid("3137f1cd-fe5e-4805-a5d8-fb477448cb3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFSinkWriter
    {
        void AddStream(IMFMediaType type, out int stream);
        void SetInputMediaType(int stream, IMFMediaType type, nint encodingParameters);
        void BeginWriting();
        void WriteSample(int stream, IMFSample sample);
        void SendStreamTick(int stream, long time);
        void _8(); void _9(); void _10();
        /// <summary>
        /// Only the slot position decides which native method runs, so this name need not match the
        /// native one.
        /// </summary>
        void DoFinalize();
    }
}

namespace MeldeRio.Windows.App.Media;

/// <summary>What the analyser measures per frame: level, bass, mid and treble (0–1) plus the beat,
/// and whether the frame comes from the practice beat.</summary>
internal readonly record struct MusicFrame(double Level, double Bass, double Mid, double Treble,
    double Beat, bool Fake);

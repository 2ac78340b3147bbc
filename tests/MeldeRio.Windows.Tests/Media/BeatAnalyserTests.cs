using MeldeRio.Windows.App.Media;

namespace MeldeRio.Windows.Tests.Media;

public sealed class BeatAnalyserTests
{
    private const int Rate = BeatAnalyser.SampleRate;
    // One display frame's worth of audio per Feed, as the island's render loop hands it over.
    private const double Dt = 1.0 / 60;

    [Fact]
    public void KicksTwiceASecondAreHeardAsBeatsRightAfterEachKick()
    {
        var analyser = new BeatAnalyser();
        var beats = new List<double>();
        var chunk = new float[Rate / 60 * 2];
        var t = 0.0;
        for (var frame = 0; frame < 6 * 60; frame++)
        {
            for (var i = 0; i < chunk.Length / 2; i++)
            {
                var at = t + (double)i / Rate;
                chunk[2 * i] = chunk[2 * i + 1] = (float)Signal(at);
            }
            t += Dt;
            if (analyser.Feed(chunk, Dt).Beat > 0) beats.Add(t);
        }

        // Five seconds after the one-second warm-up hold ten kicks; each is found within 150 ms.
        Assert.InRange(beats.Count, 8, 11);
        Assert.All(beats, at => Assert.InRange(at % 0.5, 0, 0.15));
        Assert.False(analyser.Silent);
    }

    [Fact]
    public void SilenceIsReportedOnlyAfterItHasLasted()
    {
        var analyser = new BeatAnalyser();
        var quiet = new float[Rate / 60 * 2];

        for (var frame = 0; frame < 60; frame++) analyser.Feed(quiet, Dt);
        Assert.False(analyser.Silent);

        for (var frame = 0; frame < 40; frame++) analyser.Feed(quiet, Dt);
        Assert.True(analyser.Silent);
        Assert.Equal(0, analyser.Feed(quiet, Dt).Beat);
    }

    /// <summary>A steady 440 Hz tone under a 60 Hz kick every half second that dies away in 80 ms.</summary>
    private static double Signal(double t)
    {
        var sinceKick = t % 0.5;
        var kick = 0.8 * Math.Exp(-sinceKick / 0.08) * Math.Sin(2 * Math.PI * 60 * sinceKick);
        return kick + 0.05 * Math.Sin(2 * Math.PI * 440 * t);
    }
}

namespace MeldeRio.Windows.Tests.Core;

/// <summary>Waits for work that other tasks finish (pipe and socket handlers).</summary>
static class Eventually
{
    public static async Task True(Func<bool> condition)
    {
        for (var waited = 0; !condition(); waited += 20)
        {
            if (waited > 10_000) Assert.Fail("condition not met within 10 s");
            await Task.Delay(20);
        }
    }
}

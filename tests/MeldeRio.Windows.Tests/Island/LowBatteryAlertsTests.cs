using MeldeRio.Windows.App.Island;

namespace MeldeRio.Windows.Tests.Island;

public class LowBatteryAlertsTests
{
    /// <summary>
    /// Only the percent changes between calls; every other argument stays fixed, so each test
    /// varies just the level.
    /// </summary>
    static BluetoothBattery Pods(int percent) => new("pods", "Pods", BluetoothDeviceKind.Headphones, percent, true, false);

    [Fact]
    public void ALowBatteryIsAnnouncedOnceUntilItIsChargedAgain()
    {
        var alerts = new LowBatteryAlerts();
        Assert.Empty(alerts.Due([Pods(50)]));
        // 20 percent already counts as low. The 15 that follows stays quiet because the device was
        // announced and has not been charged since.
        Assert.Equal(["pods"], alerts.Due([Pods(20)]).Select(b => b.Id));
        Assert.Empty(alerts.Due([Pods(15)]));
        Assert.Empty(alerts.Due([Pods(60)]));
        // Charging to 60 re-arms the alert, so dropping to 10 announces the device again.
        Assert.Single(alerts.Due([Pods(10)]));
    }

    [Fact]
    public void ADeviceThatLeavesTheBarIsForgotten()
    {
        var alerts = new LowBatteryAlerts();
        Assert.Single(alerts.Due([Pods(10)]));
        // An empty list forgets the device, so the next low reading counts as new.
        Assert.Empty(alerts.Due([]));
        Assert.Single(alerts.Due([Pods(10)]));
    }

    [Theory]
    [InlineData("Audio.Headphone", "Headphones")]
    [InlineData("Audio.Headset", "Headset")]
    [InlineData("Input.Keyboard", "Keyboard")]
    [InlineData("Input.Gaming", "Gamepad")]
    [InlineData(null, "Other")]
    public void KindComesFromTheEndpointCategory(string? category, string kind) =>
        Assert.Equal(kind, BluetoothBattery.KindOf(category).ToString());
}

using System;
using ScDriver;
using Xunit;

public class WindowDriversTests
{
    // No product window exists here: each window-driven driver searches, finds none and comes up
    // not alive without throwing.
    [Theory]
    [InlineData(typeof(ScDriver.VoiceroidEx.ScDeviceDriver))]
    [InlineData(typeof(ScDriver.VOICEROID2.ScDeviceDriver))]
    [InlineData(typeof(ScDriver.AItalk3.ScDeviceDriver))]
    [InlineData(typeof(ScDriver.SofTalk.ScDeviceDriver))]
    public void ComesUpNotAliveWithoutItsWindow(Type driverType)
    {
        var driver = (ScBaseDriver)Activator.CreateInstance(driverType, new object[] { new ScSpeakerDefinition[0] });
        Assert.False(driver.IsAlive);
    }
}

using ScDriver;
using Xunit;

namespace PetitGate.Tests
{
    public class VoicevoxFamilyDriversTests
    {
        [Fact]
        public void EachOfTheTwelveIsAliveInItsOwnCidRange()
        {
            // The engine lists three styles across two speakers, and every driver points at it.
            using (var e = new EngineProcess("女声1:ノーマル,ささやき", "男声1:ノーマル"))
            {
                var none = new ScSpeakerDefinition[0];
                // Each driver is paired with its cid base. The bases are 10000 apart or more, so a
                // range of base to base + 9999 never overlaps another.
                var drivers = new (ScBaseDriver drv, int cidBase)[]
                {
                    (new ScDriver.VoiceVox.ScDeviceDriver(none, e.Uri), 10000),
                    (new ScDriver.VoiceVox2nd.ScDeviceDriver(none, e.Uri), 100000),
                    (new ScDriver.VoiceVoxNemo.ScDeviceDriver(none, e.Uri), 80000),
                    (new ScDriver.CoeiroInkv22nd.ScDeviceDriver(none, e.Uri), 110000),
                    (new ScDriver.LmRoid.ScDeviceDriver(none, e.Uri), 20000),
                    (new ScDriver.LmRoid2nd.ScDeviceDriver(none, e.Uri), 130000),
                    (new ScDriver.ShareVox.ScDeviceDriver(none, e.Uri), 30000),
                    (new ScDriver.ShareVox2nd.ScDeviceDriver(none, e.Uri), 140000),
                    (new ScDriver.Itvoice.ScDeviceDriver(none, e.Uri), 50000),
                    (new ScDriver.Itvoice2nd.ScDeviceDriver(none, e.Uri), 150000),
                    (new ScDriver.AivisSpeech.ScDeviceDriver(none, e.Uri), 70000),
                    (new ScDriver.AivisSpeech2nd.ScDeviceDriver(none, e.Uri), 160000),
                };
                foreach (var (drv, cidBase) in drivers)
                {
                    // The product name is used as the failure message, so it shows which driver is
                    // not alive.
                    Assert.True(drv.IsAlive, drv.ScDriverProdName);
                    // 3 styles + the alias at CidBase
                    Assert.Equal(4, drv.Avators.Count);
                    // Every cid, the alias included, must stay inside the driver's own range.
                    Assert.All(drv.Avators.Keys, cid => Assert.InRange(cid, cidBase, cidBase + 9999));
                }
            }
        }
    }
}

using System.IO;
using System.Linq;
using ScDriver;
using Xunit;

namespace PetitGate.Tests
{
    public class VoicevoxFamilyDriversTests
    {
        [Fact]
        public void EachOfTheTwelveIsAliveInItsOwnCidRange()
        {
            using (var e = new EngineProcess("女声1:ノーマル,ささやき", "男声1:ノーマル"))
            {
                var none = new ScSpeakerDefinition[0];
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
                    Assert.True(drv.IsAlive, drv.ScDriverProdName);
                    // 3 styles + the alias at CidBase
                    Assert.Equal(4, drv.Avators.Count);
                    Assert.All(drv.Avators.Keys, cid => Assert.InRange(cid, cidBase, cidBase + 9999));
                }
            }
        }

        [Fact]
        public void NotAliveWhenTheEngineDoesNotAnswer()
        {
            var drv = new ScDriver.VoiceVox.ScDeviceDriver(new ScSpeakerDefinition[0], "http://127.0.0.1:1");
            Assert.False(drv.IsAlive);
        }

        [Fact]
        public void SaveCarriesTheEffectAndResetRestoresTheDefault()
        {
            using (var e = new EngineProcess("女声1:ノーマル,ささやき", "男声1:ノーマル"))
            {
                // A named voice takes CidBase + its FixedCid; the others count from CidBase + 8000.
                var list = new[] { new ScSpeakerDefinition(0, "男声1（ノーマル）", 5) };
                var drv = new ScDriver.VoiceVox.ScDeviceDriver(list, e.Uri);
                Assert.Equal(new[] { 10005, 18000, 18001 }, drv.Avators2.Keys.OrderBy(k => k));

                var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
                string Saved(string name)
                {
                    var f = Path.Combine(dir, name + ".wav");
                    drv.Save(10005, "こんにちは", f);
                    return f;
                }
                var normal = Saved("normal");
                drv.SetVoiceEffect(10005, EnumVoiceEffect.speed, 0.5m);
                var slow = Saved("slow");
                drv.ResetVoiceEffect(10005);
                var reset = Saved("reset");

                Assert.True(new FileInfo(slow).Length > new FileInfo(normal).Length);
                Assert.Equal(File.ReadAllBytes(normal), File.ReadAllBytes(reset));
                Directory.Delete(dir, true);
            }
        }
    }
}

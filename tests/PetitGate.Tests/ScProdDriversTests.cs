using System.Collections.Generic;
using System.Linq;
using ScApplicationBus;
using ScDriver;
using ScDriver.VvoxBase;
using Xunit;

namespace PetitGate.Tests
{
    /// <summary>
    /// This is the same collection as ScDriverTests, because both rewrite the shared UriManage
    /// URIs.
    /// </summary>
    [Collection("UriManage")]
    public class ScProdDriversTests
    {
        /// <summary>
        /// These are the 14 HTTP drivers, each in a first and a 2nd instance.
        /// </summary>
        static readonly EnumScDriver[] Http =
        {
            EnumScDriver.ScDrvVoiceVox, EnumScDriver.ScDrvVoiceVox2nd, EnumScDriver.ScDrvVoiceVoxNemo, EnumScDriver.ScDrvVoiceVoxNemo2nd,
            EnumScDriver.ScDrvCoeiroInkV2, EnumScDriver.ScDrvCoeiroInkV22nd, EnumScDriver.ScDrvLmRoid, EnumScDriver.ScDrvLmRoid2nd,
            EnumScDriver.ScDrvShareVox, EnumScDriver.ScDrvShareVox2nd, EnumScDriver.ScDrvITvoice, EnumScDriver.ScDrvITvoice2nd,
            EnumScDriver.ScDrvAivisSpeech, EnumScDriver.ScDrvAivisSpeech2nd,
        };

        /// <summary>
        /// Cids are sorted ascending so they can be compared with ordered lists.
        /// </summary>
        static List<int> Cids(ScProdDrivers drivers) => drivers.AvatorListString().Keys.OrderBy(k => k).ToList();

        [Fact]
        public void DriversBootingTogetherAllLandWithCidsOfTheirOwn()
        {
            var uris = UriManage.GetInstance();
            // Each driver's URI is saved before all of them point at one engine, and restored in
            // finally.
            var old = Http.ToDictionary(d => d, d => uris.GetURIString(d));
            using (var engine = new EngineProcess("女声1:ノーマル"))
            {
                try
                {
                    foreach (var d in Http) uris.ChangeURIString(d, engine.Uri);
                    var drivers = new ScProdDrivers();
                    drivers.BootDrivers(Http.ToDictionary(d => d, d => true), new Dictionary<string, ScProdAvator2Driver[]>());
                    // The single voice gives each driver one listed cid but two entities.
                    // AvatorListEntity therefore counts twice as many entries as AvatorListString.
                    Assert.Equal(Http.Length, Cids(drivers).Count);
                    Assert.Equal(Http.Length * 2, drivers.AvatorListEntity().Count);
                }
                finally
                {
                    foreach (var d in Http) uris.ChangeURIString(d, old[d]);
                }
            }
        }

        [Fact]
        public void RebootKeepsOnlyTheSelectedDriversAndASecondInstanceTakesTheFirstsLookup()
        {
            var uris = UriManage.GetInstance();
            var old = uris.GetURIString(EnumScDriver.ScDrvVoiceVox);
            var old2nd = uris.GetURIString(EnumScDriver.ScDrvVoiceVox2nd);
            using (var engine = new EngineProcess("女声1:ノーマル"))
            {
                try
                {
                    uris.ChangeURIString(EnumScDriver.ScDrvVoiceVox, engine.Uri);
                    uris.ChangeURIString(EnumScDriver.ScDrvVoiceVox2nd, engine.Uri);
                    // The lookup is keyed "VoiceVox", and both VoiceVox instances take it. For
                    // example, Index 7 gives 10000 + 7 and 100000 + 7.
                    var lookup = new Dictionary<string, ScProdAvator2Driver[]>
                    {
                        { "VoiceVox", new[] { new ScProdAvator2Driver { AvatorName = "女声1（ノーマル）", Index = 7, DisplayIndex = 3 } } },
                    };
                    var drivers = new ScProdDrivers();
                    drivers.BootDrivers(new Dictionary<EnumScDriver, bool> { { EnumScDriver.ScDrvVoiceVox, true }, { EnumScDriver.ScDrvVoiceVox2nd, true } }, lookup);
                    Assert.Equal(new List<int> { 10007, 100007 }, Cids(drivers));
                    // DisplayIndex from the lookup is carried over to the 2nd instance too.
                    Assert.Equal(3, drivers.AvatorListEntity()[100007].DisplayIndex);

                    // Rebooting with VoiceVox set to false drops its cids. Talking to one then
                    // throws KeyNotFoundException.
                    drivers.BootDrivers(new Dictionary<EnumScDriver, bool> { { EnumScDriver.ScDrvVoiceVox, false }, { EnumScDriver.ScDrvVoiceVox2nd, true } }, lookup);
                    Assert.Equal(new List<int> { 100007 }, Cids(drivers));
                    Assert.Throws<KeyNotFoundException>(() => drivers.Talk(10007, "あ"));
                }
                finally
                {
                    uris.ChangeURIString(EnumScDriver.ScDrvVoiceVox, old);
                    uris.ChangeURIString(EnumScDriver.ScDrvVoiceVox2nd, old2nd);
                }
            }
        }
    }
}

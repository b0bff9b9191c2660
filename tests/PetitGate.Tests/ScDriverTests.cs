/*
 * xUnit tests that run the HTTP engine drivers against a local EngineProcess, which serves voices
 * given as "speaker:style,style" and exposes its Uri. They also check that the Windows product
 * drivers come up not alive without their product, that UriManage accepts or rejects URIs, and how
 * PetitKiller treats an outside process. Tests build drivers through Create and dispose the engine
 * afterwards. The UriManage collection keeps these tests from running in parallel with others in
 * that collection that touch the process-wide UriManage singleton.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ScDriver;
using ScDriver.VvoxBase;
using Xunit;

namespace PetitGate.Tests
{
    [Collection("UriManage")]
    public class ScDriverTests
    {
        /// <summary>
        /// Each row gives the driver name, a voice the driver's table knows, the cid that voice
        /// must get, and the driver's base cid; e.g. "女声1:ノーマル" under VoiceVoxNemo2nd is expected
        /// at 120001 with base 120000.
        /// </summary>
        public static TheoryData<string, string, int, int> HttpDrivers => new TheoryData<string, string, int, int>
        {
            { "VoiceVoxNemo2nd", "女声1:ノーマル", 120001, 120000 },
            { "CoeiroInk", "つくよみちゃん:れいせい", 40001, 40000 },
            { "CoeiroInkv2", "つくよみちゃん:れいせい", 90001, 90000 },
        };

        /// <summary>
        /// Any name other than the first two yields the CoeiroInkv2 driver.
        /// </summary>
        internal static ScBaseDriver Create(string name, string uri)
        {
            switch (name)
            {
                case "VoiceVoxNemo2nd": return new ScDriver.VoiceVoxNemo2nd.ScDeviceDriver(null, uri);
                case "CoeiroInk": return new ScDriver.CoeiroInk.ScDeviceDriver(null, uri);
                default: return new ScDriver.CoeiroInkv2.ScDeviceDriver(null, uri);
            }
        }

        [Theory, MemberData(nameof(HttpDrivers))]
        public void HttpDriverListsEngineVoicesUnderTableCidsAndCountsTheRestFromSplitLine(string name, string known, int knownCid, int cidBase)
        {
            // The engine serves the known voice plus an unknown speaker with two styles that no
            // table lists.
            using (var engine = new EngineProcess(known, "未知:ノーマル,ささやき"))
            {
                var drv = Create(name, engine.Uri);
                Assert.True(drv.IsAlive);
                var voices = drv.Avators2;
                // "つくよみちゃん:れいせい" becomes "つくよみちゃん（れいせい）", the format the engine's speaker list
                // produces.
                Assert.Equal(known.Replace(":", "（") + "）", voices[knownCid]);
                // Unknown styles are numbered from base plus 8000 in order, e.g. 48000 and 48001
                // for CoeiroInk.
                Assert.Equal("未知（ノーマル）", voices[cidBase + 8000]);
                Assert.Equal("未知（ささやき）", voices[cidBase + 8001]);
                // The base cid is missing from Avators2 but present in Avators as an alias that
                // shares the known voice's effect object.
                Assert.False(voices.ContainsKey(cidBase));
                var all = drv.Avators;
                Assert.True(all[cidBase].IsAliasCode);
                Assert.Same(all[knownCid].VoiceEffects, all[cidBase].VoiceEffects);
            }
        }

        [Fact]
        public void SaveWritesAWavThatFollowsTheTextAndTheSpeed()
        {
            using (var engine = new EngineProcess("女声1:ノーマル"))
            {
                var drv = Create("VoiceVoxNemo2nd", engine.Uri);
                // A fresh GUID-named temp directory keeps the output files of separate runs apart.
                var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
                string InDir(string file) => Path.Combine(dir, file);
                drv.Save(120001, "あい", InDir("a.wav"));
                drv.Save(120001, new[] { "あい", "うえお" }, InDir("b.wav"));
                drv.SetVoiceEffect(120001, EnumVoiceEffect.speed, 0.5m);
                drv.Save(120001, "あい", InDir("c.wav"));
                long shortText = new FileInfo(InDir("a.wav")).Length, longText = new FileInfo(InDir("b.wav")).Length, slow = new FileInfo(InDir("c.wav")).Length;
                Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(dir, "a.wav")), 0, 4));
                // Two texts must give a longer WAV than one, and speed 0.5 must give a longer one
                // than the default speed.
                Assert.True(longText > shortText);
                Assert.True(slow > shortText);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UnreachableEngineLeavesTheDriverNotAliveAndItsCallsFail()
        {
            // FreePort yields a port with nothing listening, so the engine cannot be reached.
            var drv = Create("CoeiroInkv2", "http://127.0.0.1:" + EngineProcess.FreePort());
            Assert.False(drv.IsAlive);
            // Assert.Throws<Exception> passes only when the thrown type is exactly Exception, not
            // a subclass.
            Assert.Throws<Exception>(() => drv.Avators2);
            Assert.Throws<Exception>(() => drv.GetVoiceEffect(90000, EnumVoiceEffect.volume));
        }

        [Fact]
        public void EffectsClampEmotionsAndCidsFollowTheBaseRules()
        {
            using (var engine = new EngineProcess("女声1:ノーマル"))
            {
                var drv = Create("VoiceVoxNemo2nd", engine.Uri);
                // Out-of-range values are clamped: speed 5 reads back as 2.00, and pitch -1 as
                // -0.15.
                drv.SetVoiceEffect(120001, EnumVoiceEffect.speed, 5m);
                Assert.Equal(2.00m, drv.GetVoiceEffect(120001, EnumVoiceEffect.speed));
                drv.SetVoiceEffect(120001, EnumVoiceEffect.pitch, -1m);
                Assert.Equal(-0.15m, drv.GetVoiceEffect(120001, EnumVoiceEffect.pitch));
                // The base cid reads the same value because it is an alias of 120001.
                Assert.Equal(-0.15m, drv.GetVoiceEffect(120000, EnumVoiceEffect.pitch));
                drv.ResetVoiceEffect(120001);
                Assert.Equal(1.0m, drv.GetVoiceEffect(120001, EnumVoiceEffect.speed));
                Assert.Throws<Exception>(() => drv.GetVoiceEffect(120001, EnumVoiceEffect.alpha));

                // Setting an emotion does not throw here, while reading one does.
                drv.SetVoiceEmotion(120001, "喜び", 1m);
                Assert.Throws<Exception>(() => drv.GetVoiceEmotion(120001, "喜び"));
                Assert.Throws<Exception>(() => drv.SetVoiceEffect(120999, EnumVoiceEffect.speed, 1m));

                // 未登録の cid の Play は例外になり、次の Play を待たせない
                Assert.Throws<Exception>(() => drv.Play(120999, "あ"));
                // The 10 s bound checks that the failed Play left nothing that blocks the next
                // Play.
                Assert.True(System.Threading.Tasks.Task.Run(() => drv.Play(120001, "あ")).Wait(10000));
            }
        }

        [Fact]
        public void UriManageReplacesOnAValidUriAndKeepsTheOldOnAnInvalidOne()
        {
            var uris = UriManage.GetInstance();
            // The old value is saved first and restored in finally, because the singleton is
            // shared with other tests.
            var old = uris.GetURIString(EnumScDriver.ScDrvShareVox2nd);
            try
            {
                Assert.True(uris.ChangeURIString(EnumScDriver.ScDrvShareVox2nd, "http://127.0.0.1:6000/v1/"));
                // The trailing slash is dropped when the URI is stored.
                Assert.Equal("http://127.0.0.1:6000/v1", uris.GetURIString(EnumScDriver.ScDrvShareVox2nd));
                // An invalid URI returns false and leaves the stored value unchanged.
                Assert.False(uris.ChangeURIString(EnumScDriver.ScDrvShareVox2nd, "not a uri"));
                Assert.Equal("http://127.0.0.1:6000/v1", uris.GetURIString(EnumScDriver.ScDrvShareVox2nd));
            }
            finally
            {
                uris.ChangeURIString(EnumScDriver.ScDrvShareVox2nd, old);
            }
        }

        [Theory]
        [InlineData("BouyomiChan")]
        [InlineData("CeVio")]
        [InlineData("AiVoiceEditor")]
        public void WindowsProductDriverComesUpNotAliveWhenTheProductIsAbsent(string name)
        {
            ScBaseDriver drv;
            switch (name)
            {
                case "BouyomiChan": drv = new ScDriver.BouyomiChan.ScDeviceDriver(); break;
                case "CeVio": drv = new ScDriver.CeVio.ScDeviceDriver(new ScSpeakerDefinition[0]); break;
                default: drv = new ScDriver.AiVoiceEditor.ScDeviceDriver(new ScSpeakerDefinition[0]); break;
            }
            Assert.False(drv.IsAlive);
        }

        [Fact]
        public void PetitKillerLeavesAProcessStartedFromElsewhereRunning()
        {
            using (var sleeper = Process.Start("sleep", "30"))
            {
                // Runs PetitKiller32.exe under mono with "sleep" as its argument, and the
                // base-directory working directory lets the relative exe path resolve.
                var killer = Process.Start(new ProcessStartInfo("mono", "PetitKiller32.exe sleep")
                {
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                    UseShellExecute = false,
                });
                killer.WaitForExit(20000);
                Assert.Equal(0, killer.ExitCode);
                // The killer must exit with 0 while the sleep process started by the test keeps
                // running, and the test then kills it itself.
                Assert.False(sleeper.HasExited);
                sleeper.Kill();
            }
        }
    }
}

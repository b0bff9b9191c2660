using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PetitGate;
using ScApplicationBus;
using ScDriver;
using Xunit;

namespace PetitGate.Tests
{
    /// <summary>
    /// クラスで1つの PetitGate：起動プログラム（PetitGate.exe）を mono で起動し、エンジンの代役1つを
    /// VoiceVox と CoeiroInkV2（/v1 の下）の両方に渡して、VoiceVox・CoeiroInkV2・VOICEPEAK・CeVIO を選んで ScanDevice する
    /// </summary>
    public sealed class PetitGateHost : IDisposable
    {
        static string Here(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

        private readonly Process gate;
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public EngineProcess Engine { get; } = new EngineProcess("女声1:ノーマル,ささやき");
        public IPetitGateObject Client { get; }

        public PetitGateHost()
        {
            var address = "net.tcp://127.0.0.1:" + EngineProcess.FreePort() + "/PetitGate";
            gate = Process.Start(new ProcessStartInfo("mono", $"\"{Here("PetitGate.exe")}\" {address} \"{Here("voicepeak.exe")}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            try
            {
                // 起動プログラムは待受けを開いてからアドレスを1行出す
                Assert.Equal(address, gate.StandardOutput.ReadLine());
                Client = ChannelFactory<IPetitGateObject>.CreateChannel(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
                Client.SetVoicevoxFamilyUri(EnumScDriver.ScDrvVoiceVox, Engine.Uri);
                Client.SetVoicevoxFamilyUri(EnumScDriver.ScDrvCoeiroInkV2, Engine.Uri + "/v1");
                Client.ScanDevice(new Dictionary<EnumScDriver, bool>
                {
                    { EnumScDriver.ScDrvVoiceVox, true },
                    { EnumScDriver.ScDrvCoeiroInkV2, true },
                    { EnumScDriver.ScDrvVoicePeak, true },
                    { EnumScDriver.ScDrvCevio, true },
                }, new Dictionary<string, ScProdAvator2Driver[]>
                {
                    { "VoiceVox", new[] { new ScProdAvator2Driver { AvatorName = "女声1（ノーマル）", Index = 7 } } },
                    { "Voicepeak", new[] { new ScProdAvator2Driver { AvatorName = "話者B", Index = 5 } } },
                    { "CoeiroInkv2", new[] { new ScProdAvator2Driver { AvatorName = "女声1（ノーマル）", Index = 0 } } },
                });
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// 後片付けされる一時フォルダの中のファイル名
        /// </summary>
        public string TempFile() => Path.Combine(dir, Guid.NewGuid() + ".wav");

        public void Dispose()
        {
            (Client as ICommunicationObject)?.Abort();
            try
            {
                gate.Kill();
                gate.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
                // もう終わっている
            }
            Engine.Dispose();
            Directory.Delete(dir, true);
        }
    }

    public class PetitGateServiceTests : IClassFixture<PetitGateHost>
    {
        private readonly PetitGateHost host;
        private IPetitGateObject Client => host.Client;

        public PetitGateServiceTests(PetitGateHost host) => this.host = host;

        /// <summary>
        /// from 行目以降のエンジンの記録から、cid 10007（スタイル0）で text を問合せた audio_query の行を、出るまで最長10秒待って返す
        /// </summary>
        string[] Queries(int from, string text)
        {
            var found = new string[0];
            for (var until = DateTime.Now.AddSeconds(10); found.Length == 0 && DateTime.Now < until; Thread.Sleep(100))
                found = host.Engine.Log(from).Where(l => l.StartsWith("POST ") && l.Contains("/audio_query?")
                    && l.Contains(" -> 200 speaker=0 ") && l.EndsWith(" kana=" + text)).ToArray();
            return found;
        }

        [Fact]
        public void ScanDeviceListsTheSelectedDriversVoicesUnderTheirCids()
        {
            // VoiceVox: 指定の 7 と 18000 から、CoeiroInkV2: 指定の 0（CidBase そのもの）と 98000 から、
            // VOICEPEAK: 指定の 5 と 6。別名（各 CidBase）は一覧に出ず、CeVIO（3xxx）は製品が無く生きていない
            Assert.Equal(new Dictionary<int, string>
            {
                [10007] = "女声1（ノーマル）",
                [18000] = "女声1（ささやき）",
                [90000] = "女声1（ノーマル）",
                [98000] = "女声1（ささやき）",
                [9005] = "話者B",
                [9006] = "話者A",
            }, Client.AvatorListString());
            Assert.True(Client.AvatorListEntity()[10000].IsAlias);
            Assert.False(Client.AvatorListEntity()[90000].IsAlias);
        }

        [Fact]
        public void SetVoicevoxFamilyUriHandsTheBasePathToTheDriver()
        {
            Assert.Contains(host.Engine.Log(), l => l.StartsWith("GET /v1/speakers -> 200"));
        }

        [Fact]
        public void TalkAndTalk2AskTheEngineForTheTextWithoutAnAudioDevice()
        {
            int from = host.Engine.Log().Length;
            Client.Talk(10007, "たちつ");
            Assert.NotEmpty(Queries(from, "たちつ"));

            from = host.Engine.Log().Length;
            Client.Talk2(10007, new[] { "なに", "ぬねの" });
            Assert.Single(Queries(from, "なにぬねの"));
        }

        [Fact]
        public void TalkAsyncAndTalkAsync2ReachTheEngine()
        {
            int from = host.Engine.Log().Length;
            Client.TalkAsync(10007, "はひふ");
            Assert.NotEmpty(Queries(from, "はひふ"));

            from = host.Engine.Log().Length;
            Client.TalkAsync2(10007, new[] { "まみ", "むめも" });
            Assert.Single(Queries(from, "まみむめも"));
        }

        [Fact]
        public void Save2SavesTheJoinedTextsAsSaveDoes()
        {
            string one = host.TempFile(), two = host.TempFile();
            Client.Save(10007, "あいう", one);
            Client.Save2(10007, new[] { "あい", "う" }, two);
            Assert.Equal(File.ReadAllBytes(one), File.ReadAllBytes(two));
        }

        [Fact]
        public void SetEffectClampsAndShowsInTheCurrentParamsUntilReset()
        {
            decimal Speed(Dictionary<string, Dictionary<string, Dictionary<string, decimal>>> p) => p["effect"]["speed"]["value"];
            string Saved()
            {
                var f = host.TempFile();
                Client.Save(10007, "さしすせそ", f);
                return f;
            }

            Client.SetEffect(10007, EnumVoiceEffect.speed, 9m);
            decimal got = Client.GetEffect(10007, EnumVoiceEffect.speed), current = Speed(Client.TakeCurrentParam2(10007));
            var fast = Saved();
            Client.ResetEffect(10007);
            var normal = Saved();

            Assert.Equal(2.00m, got);
            Assert.Equal(2.00m, current);
            Assert.Equal(1.0m, Speed(Client.TakeDefaultParam2(10007)));
            Assert.Equal(1.0m, Client.GetEffect(10007, EnumVoiceEffect.speed));
            Assert.True(new FileInfo(fast).Length < new FileInfo(normal).Length);
        }

        [Fact]
        public void VoicePeakEmotionClampsAndResetRestoresTheDefault()
        {
            // 話者A の感情は bright, dark（stubs/voicepeak/voicepeak.narrators）
            decimal before = Client.TakeDefaultParam2(9006)["emotion"]["dark"]["value"];
            Client.SetEmotion(9006, "dark", 150m);
            decimal clamped = Client.GetEmotion(9006, "dark");
            Client.ResetEmotion(9006);

            Assert.Equal(100m, clamped);
            Assert.Equal(before, Client.GetEmotion(9006, "dark"));
        }

        [Fact]
        public void GetLogsHandsOverTheVoicePeakErrorOnce()
        {
            Client.Save(9005, "", host.TempFile());
            Assert.Contains(Client.GetLogs(), m => m.Contains("話者B") && m.Contains("exit 1") && m.Contains("error: text is empty"));
            Assert.Empty(Client.GetLogs());
        }

        [Fact]
        public void SetAvatorTakesAKnownCidAndUnknownCidsFault()
        {
            Client.SetAvator(10007);
            Assert.Throws<FaultException<ExceptionDetail>>(() => Client.SetAvator(12345));
            Assert.Throws<FaultException<ExceptionDetail>>(() => Client.GetEffect(12345, EnumVoiceEffect.speed));
        }
    }
}

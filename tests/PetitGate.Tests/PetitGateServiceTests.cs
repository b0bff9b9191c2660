using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using PetitGate;
using ScApplicationBus;
using ScDriver;
using Xunit;

namespace PetitGate.Tests
{
    public class PetitGateServiceTests
    {
        static string Here(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

        [Fact]
        public void ServiceBootsTheSelectedDriversAndServesThemOverNetTcp()
        {
            using (var voicevox = new EngineProcess("女声1:ノーマル"))
            using (var coeiroink = new EngineProcess("未知:ノーマル"))
            {
                var address = "net.tcp://127.0.0.1:" + EngineProcess.FreePort() + "/PetitGate";
                var gate = Process.Start(new ProcessStartInfo("mono", $"\"{Here("PetitGate.exe")}\" {address} \"{Here("voicepeak.exe")}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                });
                try
                {
                    Assert.Equal(address, gate.StandardOutput.ReadLine());
                    var client = ChannelFactory<IPetitGateObject>.CreateChannel(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));

                    client.SetVoicevoxFamilyUri(EnumScDriver.ScDrvVoiceVox, voicevox.Uri);
                    client.SetVoicevoxFamilyUri(EnumScDriver.ScDrvCoeiroInkV2, coeiroink.Uri + "/v1");
                    client.ScanDevice(new Dictionary<EnumScDriver, bool>
                    {
                        { EnumScDriver.ScDrvVoiceVox, true },
                        { EnumScDriver.ScDrvCoeiroInkV2, true },
                        { EnumScDriver.ScDrvVoicePeak, true },
                        { EnumScDriver.ScDrvCevio, true },
                    }, new Dictionary<string, ScProdAvator2Driver[]>
                    {
                        { "VoiceVox", new[] { new ScProdAvator2Driver { AvatorName = "女声1（ノーマル）", Index = 7 } } },
                    });

                    var voices = client.AvatorListString();
                    Assert.Equal("女声1（ノーマル）", voices[10007]);
                    Assert.Equal("未知（ノーマル）", voices[98000]);
                    Assert.Equal(new[] { 9001, 9002 }, voices.Keys.Where(k => k / 1000 == 9).OrderBy(k => k));
                    Assert.False(voices.ContainsKey(10000));
                    Assert.True(client.AvatorListEntity()[10000].IsAlias);
                    Assert.DoesNotContain(voices.Keys, k => k / 1000 == 3);

                    var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
                    client.Save2(10007, new[] { "あい", "う" }, file);
                    Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));
                    File.Delete(file);

                    client.SetEffect(10007, EnumVoiceEffect.speed, 9m);
                    Assert.Equal(2.00m, client.GetEffect(10007, EnumVoiceEffect.speed));
                    client.ResetEffect(10007);
                    Assert.Equal(client.TakeDefaultParam2(10007)["effect"]["speed"]["value"], client.TakeCurrentParam2(10007)["effect"]["speed"]["value"]);

                    client.Save(9001, "", file);
                    Assert.Contains(client.GetLogs(), m => m.Contains("error"));
                    Assert.Empty(client.GetLogs());

                    Assert.Throws<FaultException<ExceptionDetail>>(() => client.GetEffect(12345, EnumVoiceEffect.speed));
                }
                finally
                {
                    gate.Kill();
                }
            }
        }
    }
}

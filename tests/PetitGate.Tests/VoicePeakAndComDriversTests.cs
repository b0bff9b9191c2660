using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using ScDriver;
using Xunit;

namespace PetitGate.Tests
{
    public class VoicePeakAndComDriversTests
    {
        // the stand-in (stubs/voicepeak) is copied beside the tests: 話者A (bright, dark), 話者B (soft)
        public VoicePeakAndComDriversTests()
        {
            ScDriver.VoicePeak.ScDeviceDriver.VoicePeakPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "voicepeak.exe");
        }

        static ScDriver.VoicePeak.ScDeviceDriver VoicePeak()
            => new ScDriver.VoicePeak.ScDeviceDriver(new[] { new ScSpeakerDefinition(0, "話者B", 5) });

        [Theory]
        [InlineData("CeVioAi")]
        [InlineData("SAPI5")]
        public void ComDriversComeUpNotAliveWithoutTheirProduct(string driver)
        {
            ScBaseDriver d = driver == "SAPI5" ? new ScDriver.SAPI5.ScDeviceDriver()
                : (ScBaseDriver)new ScDriver.CeVioAi.ScDeviceDriver(new ScSpeakerDefinition[0]);
            Assert.False(d.IsAlive);
        }

        [Fact]
        public void NarratorsGetListedCidsThenCountUpAboveThem()
        {
            var d = VoicePeak();
            Assert.Equal(new Dictionary<int, string> { [9005] = "話者B", [9006] = "話者A" }, d.Avators2);
            Assert.True(d.Avators[9000].IsAliasCode);
        }

        [Fact]
        public void SaveWritesWaveFromTextAndSpeed()
        {
            var d = VoicePeak();
            long Length(string text)
            {
                string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
                d.Save(9006, text, f);
                using (var r = new WaveFileReader(f)) { File.Delete(f); return r.Length; }
            }
            long two = Length("ab");
            Assert.True(two > 0);
            Assert.Equal(2 * two, Length("abcd"));
            d.SetVoiceEffect(9006, EnumVoiceEffect.speed, 200);
            Assert.Equal(two, Length("abcd"));
        }

        [Fact]
        public void EmotionsComeFromTheNarratorAndClamp()
        {
            var d = VoicePeak();
            Assert.Equal(new[] { "soft" }, d.GetEmotionParams(9005).Keys);
            d.SetVoiceEmotion(9006, "dark", 150);
            Assert.Equal(100, d.GetVoiceEmotion(9006, "dark"));
        }

        [Fact]
        public void EmptyTextRaisesTheCommandsErrorLine()
        {
            var d = VoicePeak();
            var messages = new List<string>();
            d.OnMessage += messages.Add;
            string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            d.Save(9005, "", f);
            Assert.Contains(messages, m => m.Contains("話者B") && m.Contains("exit 1") && m.Contains("error: text is empty"));
            Assert.False(File.Exists(f));
        }
    }
}

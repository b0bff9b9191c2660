using System;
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
            // The path is static, so it is set in the constructor, which xUnit runs before every
            // test.
            ScDriver.VoicePeak.ScDeviceDriver.VoicePeakPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "voicepeak.exe");
        }

        static ScDriver.VoicePeak.ScDeviceDriver VoicePeak()
            => new ScDriver.VoicePeak.ScDeviceDriver(new[] { new ScSpeakerDefinition(0, "話者B", 5) });

        [Fact]
        public void Sapi5ComesUpNotAliveWithoutItsProduct()
        {
            Assert.False(new ScDriver.SAPI5.ScDeviceDriver().IsAlive);
        }

        [Fact]
        public void SaveWritesWaveFromTextAndSpeed()
        {
            var d = VoicePeak();
            long Length(string text)
            {
                string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
                d.Save(9006, text, f);
                // WaveFileReader.Length counts audio data bytes only, not the header.
                using (var r = new WaveFileReader(f)) { File.Delete(f); return r.Length; }
            }
            long two = Length("ab");
            Assert.True(two > 0);
            // Output grows in proportion to text: four characters make twice the data of two.
            Assert.Equal(2 * two, Length("abcd"));
            // On this driver speed 200 halves the length, so "abcd" comes out as long as "ab" at
            // the default speed.
            d.SetVoiceEffect(9006, EnumVoiceEffect.speed, 200);
            Assert.Equal(two, Length("abcd"));
        }
    }
}

// Stand-in for the VOICEPEAK command line (voicepeak.exe), for ScDriver.VoicePeak.ScDeviceDriver:
// point ScDeviceDriver.VoicePeakPath at this build. Narrators and their emotions come from
// voicepeak.narrators beside the executable; -s/-n/-o write a WAV computed from the text, --speed
// and --pitch. An unknown narrator or an empty text writes an error line to the error output and
// exits with 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace VoicePeakStub
{
    class Program
    {
        const int Rate = 24000;

        static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            var narrators = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "voicepeak.narrators"))
                .Where(l => l.Contains("=") && !l.StartsWith("#"))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1).Split(','));

            var opt = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
                opt[args[i]] = i + 1 < args.Length ? args[i + 1] : "";

            if (opt.ContainsKey("--list-narrator"))
            {
                foreach (var n in narrators.Keys) Console.WriteLine(n);
                return 0;
            }
            string narrator = opt.ContainsKey("--list-emotion") ? opt["--list-emotion"]
                : opt.ContainsKey("-n") ? opt["-n"] : narrators.Keys.First();
            if (!narrators.ContainsKey(narrator))
                return Fail("unknown narrator: " + narrator);
            if (opt.ContainsKey("--list-emotion"))
            {
                foreach (var e in narrators[narrator]) Console.WriteLine(e);
                return 0;
            }

            string text = opt.ContainsKey("-s") ? opt["-s"] : "";
            if (text.Length == 0)
                return Fail("text is empty");
            int speed = opt.ContainsKey("--speed") ? int.Parse(opt["--speed"]) : 100;
            int pitch = opt.ContainsKey("--pitch") ? int.Parse(opt["--pitch"]) : 0;
            WriteWave(opt.ContainsKey("-o") ? opt["-o"] : "output.wav", text, speed, pitch);
            return 0;
        }

        static int Fail(string message)
        {
            Console.Error.WriteLine("error: " + message);
            return 1;
        }

        /// <summary>
        /// 16bit mono. One tone per character, 0.12 s at speed 100 (shorter as speed rises); the
        /// character picks the tone and pitch (cents) raises or lowers it.
        /// </summary>
        static void WriteWave(string file, string text, int speed, int pitch)
        {
            int perChar = Rate * 12 / 100 * 100 / speed;
            var samples = new List<short>();
            foreach (char c in text)
            {
                double freq = (220 + c % 24 * 20) * Math.Pow(2, pitch / 1200.0);
                for (int i = 0; i < perChar; i++)
                    samples.Add((short)(8000 * Math.Sin(2 * Math.PI * freq * i / Rate)));
            }
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(36 + samples.Count * 2);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(Rate);
                w.Write(Rate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(samples.Count * 2);
                foreach (var s in samples) w.Write(s);
            }
        }
    }
}

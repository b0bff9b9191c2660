// Stand-in for a VOICEVOX-compatible speech engine (the HTTP products the VvoxBase drivers talk to).
// Loopback only. Start: mono EngineStub.exe --port 50021 --speaker "女声1:ノーマル,ささやき" --speaker "男声1:ノーマル"
// Style ids count from 0 across all speakers. Routes go by the last path segment, so a base path such as /v1 works:
// GET version, GET speakers, POST audio_query?text=&speaker=, POST synthesis?speaker= (query JSON body -> 16-bit mono WAV).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace EngineStub
{
    [DataContract] public class Style { [DataMember] public string name; [DataMember] public int id; }

    [DataContract]
    public class Speaker
    {
        [DataMember] public string name;
        [DataMember] public string speaker_uuid;
        [DataMember] public Style[] styles;
        [DataMember] public string version;
    }

    [DataContract]
    public class Mora
    {
        [DataMember] public string text;
        [DataMember] public string consonant;
        [DataMember] public double? consonant_length;
        [DataMember] public string vowel;
        [DataMember] public double? vowel_length;
        [DataMember] public double? pitch;
    }

    [DataContract]
    public class AccentPhrase
    {
        [DataMember] public Mora[] moras;
        [DataMember] public int accent;
        [DataMember] public Mora pause_mora;
    }

    [DataContract]
    public class AudioQuery
    {
        [DataMember] public AccentPhrase[] accent_phrases;
        [DataMember] public double speedScale;
        [DataMember] public double pitchScale;
        [DataMember] public double intonationScale;
        [DataMember] public double volumeScale;
        [DataMember] public double prePhonemeLength;
        [DataMember] public double postPhonemeLength;
        [DataMember] public int outputSamplingRate;
        [DataMember] public bool outputStereo;
        [DataMember] public string kana;
    }

    public static class Program
    {
        const string Version = "0.0.0-stub";
        static readonly List<Speaker> Speakers = new List<Speaker>();

        public static void Main(string[] args)
        {
            int port = 50021;
            int styleId = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] != "--speaker") continue;
                var parts = args[i + 1].Split(new[] { ':' }, 2);
                var styles = parts.Length > 1 ? parts[1].Split(',') : new[] { "ノーマル" };
                Speakers.Add(new Speaker
                {
                    name = parts[0],
                    speaker_uuid = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(parts[0]))).ToString(),
                    styles = styles.Select(s => new Style { name = s, id = styleId++ }).ToArray(),
                    version = Version,
                });
            }

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"engine stub on http://127.0.0.1:{port}/ : {Speakers.Count} speakers, {styleId} styles");
            while (true)
            {
                try
                {
                    Handle(listener.GetContext());
                }
                catch (Exception e)
                {
                    // Mono の HttpListener は Content-Length の無い POST に自分で 411 を返し、閉じた応答を渡してくる
                    Console.WriteLine("request dropped: " + e.GetType().Name + ": " + e.Message);
                }
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var res = ctx.Response;
            string route = req.Url.Segments.Last().Trim('/');
            string post = req.HttpMethod == "POST" ? route : null;
            string line;
            try
            {
                bool known = int.TryParse(req.QueryString["speaker"], out int speaker)
                    && Speakers.Any(s => s.styles.Any(st => st.id == speaker));
                if (req.HttpMethod == "GET" && route == "version")
                {
                    Send(res, Version);
                    line = Version;
                }
                else if (req.HttpMethod == "GET" && route == "speakers")
                {
                    Send(res, Speakers.ToArray());
                    line = $"{Speakers.Count} speakers";
                }
                else if ((post == "audio_query" || post == "synthesis") && !known)
                {
                    res.StatusCode = 422;
                    Send(res, "unknown speaker " + req.QueryString["speaker"]);
                    line = "unknown speaker " + req.QueryString["speaker"];
                }
                else if (post == "audio_query")
                {
                    var query = MakeQuery(req.QueryString["text"] ?? "");
                    Send(res, query);
                    line = $"speaker={speaker} phrases={query.accent_phrases.Length} moras={query.accent_phrases.Sum(p => p.moras.Length)} kana={query.kana}";
                }
                else if (post == "synthesis")
                {
                    AudioQuery query;
                    query = (AudioQuery)new DataContractJsonSerializer(typeof(AudioQuery)).ReadObject(req.InputStream);
                    var wav = Synthesize(query, out double seconds, out int frames, out double hz, out double amplitude);
                    res.ContentType = "audio/wav";
                    res.ContentLength64 = wav.Length;
                    res.OutputStream.Write(wav, 0, wav.Length);
                    line = $"speaker={speaker} duration={seconds:0.###}s frames={frames} rate={query.outputSamplingRate} hz={hz:0.#} amplitude={amplitude:0}";
                }
                else
                {
                    res.StatusCode = 404;
                    line = "not found";
                }
            }
            catch (Exception e)
            {
                res.StatusCode = 500;
                line = e.GetType().Name + ": " + e.Message;
            }
            Console.WriteLine($"{req.HttpMethod} {req.Url.PathAndQuery} -> {res.StatusCode} {line}");
            res.Close();
        }

        static void Send(HttpListenerResponse res, object body)
        {
            var ms = new MemoryStream();
            new DataContractJsonSerializer(body.GetType()).WriteObject(ms, body);
            res.ContentType = "application/json";
            res.ContentLength64 = ms.Length;
            ms.WriteTo(res.OutputStream);
        }

        /// <summary>
        /// 句読点と空白で区切った一続きを1アクセント句、1文字を1モーラとする
        /// </summary>
        static AudioQuery MakeQuery(string text) => new AudioQuery
        {
            accent_phrases = Regex.Split(text, @"[、。！？,.!?\s]+").Where(p => p.Length > 0).Select(p => new AccentPhrase
            {
                moras = p.Select(c => new Mora { text = c.ToString(), vowel = "a", vowel_length = 0.1, pitch = 5.5 }).ToArray(),
                accent = 1,
            }).ToArray(),
            speedScale = 1.0,
            pitchScale = 0.0,
            intonationScale = 1.0,
            volumeScale = 1.0,
            prePhonemeLength = 0.1,
            postPhonemeLength = 0.1,
            outputSamplingRate = 24000,
            outputStereo = false,
            kana = text,
        };

        /// <summary>
        /// 長さはモーラ長の和/話速+前後無音、音はvolumeScaleで振幅、pitchScaleで周波数の変わる正弦波
        /// </summary>
        static byte[] Synthesize(AudioQuery q, out double seconds, out int frames, out double hz, out double amplitude)
        {
            var moras = q.accent_phrases.SelectMany(p => p.pause_mora == null ? p.moras : p.moras.Concat(new[] { p.pause_mora }));
            seconds = moras.Sum(m => (m.consonant_length ?? 0) + (m.vowel_length ?? 0)) / q.speedScale + q.prePhonemeLength + q.postPhonemeLength;
            int rate = q.outputSamplingRate;
            frames = (int)Math.Round(seconds * rate);
            hz = 220 * Math.Pow(2, q.pitchScale);
            amplitude = Math.Max(0, Math.Min(short.MaxValue, 8000 * q.volumeScale));

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + frames * 2);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(rate);
            w.Write(rate * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(frames * 2);
            for (int i = 0; i < frames; i++) w.Write((short)Math.Round(amplitude * Math.Sin(2 * Math.PI * hz * i / rate)));
            w.Flush();
            return ms.ToArray();
        }
    }
}

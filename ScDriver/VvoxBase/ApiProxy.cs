/*
 * Talks to a VOICEVOX-style engine over HTTP. Each synthesis first posts the text and style to
 * /audio_query, overwrites the returned query's six scale fields with the caller's parameters, and
 * posts it to /synthesis for WAV bytes. Speak plays those bytes through NAudio, and Save writes
 * them to disk. Every call blocks on the tasks of one static HttpClient. GetAvatorParams reads a
 * style's default scales by querying a one-character text and copying them into the parameter
 * subclass chosen by the driver kind.
 */
using NAudio.Wave;
using ScDriver.StaticResource;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace ScDriver.VvoxBase
{
    /// <summary>
    /// VOICEVOX互換エンジンのHTTP API呼出し
    /// Every route is put behind uriStr, so a base path such as /v1 stays in front of it.
    /// </summary>
    public class ApiProxy
    {
        /// <summary>
        /// Only used to pick which parameter subclass GetAvatorParams returns.
        /// </summary>
        private readonly EnumScDriver Driver;
        private readonly string BaseUri;
        /// <summary>
        /// Shared by every instance, and each method blocks on its tasks with .Result, so the whole
        /// API is synchronous.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// 再生デバイス名（空ならば既定のデバイス）
        /// </summary>
        public string PlayDeviceName { get; set; } = "";

        public ApiProxy(EnumScDriver driver, string uriStr)
        {
            Driver = driver;
            BaseUri = uriStr.TrimEnd('/');
        }

        /// <summary>
        /// 疎通確認（GET /version）
        /// </summary>
        public bool CheckConnectivity()
        {
            try
            {
                // A non-success status gives false, and any network failure (wrapped in
                // AggregateException by .Result) is caught and also gives false.
                using (var res = Client.GetAsync(BaseUri + "/version").Result)
                {
                    return res.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 利用可能なスタイルの一覧（スタイルID → "話者名（スタイル名）"）
        /// </summary>
        public Dictionary<int, string> AvailableCasts()
        {
            var speakers = ReadJson<VoiceVoxSpeaker[]>(Client.GetAsync(BaseUri + "/speakers").Result);
            var casts = new Dictionary<int, string>();
            foreach (var speaker in speakers)
            {
                foreach (var style in speaker.styles)
                {
                    // The indexer assignment means a repeated style id overwrites the earlier
                    // entry instead of throwing. Speaker "女声1" with style "ノーマル" becomes
                    // "女声1（ノーマル）".
                    casts[style.Id] = string.Format("{0}（{1}）", speaker.name, style.Name);
                }
            }
            return casts;
        }

        /// <summary>
        /// スタイルの既定パラメータ（audio_query の各スケール）
        /// </summary>
        public ProdAvatorParams GetAvatorParams(int id)
        {
            // A one-character text is enough to get a query carrying the style's default scales,
            // at the cost of one HTTP round trip.
            var query = AudioQuery(id, "あ");
            ProdAvatorParams param;
            switch (Driver)
            {
                case EnumScDriver.ScDrvVoiceVoxNemo:
                case EnumScDriver.ScDrvVoiceVoxNemo2nd:
                    param = new VoiceVoxNemoParams();
                    break;
                case EnumScDriver.ScDrvCoeiroInkV2:
                case EnumScDriver.ScDrvCoeiroInkV22nd:
                    param = new Coeiroinkv2Params();
                    break;
                default:
                    param = new VoiceVoxParams();
                    break;
            }
            // Only the six scales are copied, so every other field of the new subclass keeps its
            // own defaults.
            CopyScales(query, param);
            return param;
        }

        /// <summary>
        /// 発声（再生終了まで戻らない）
        /// The engine's failures reach the caller; a missing audio device only leaves the text unplayed.
        /// </summary>
        public void Speak(int id, ProdAvatorParams p, string text)
        {
            // Synthesis sits outside the try, so engine and HTTP errors reach the caller while
            // playback errors are swallowed.
            var wav = Synthesis(id, p, text);
            try
            {
                using (var reader = new WaveFileReader(new MemoryStream(wav)))
                using (var player = new WaveOutEvent())
                {
                    // -1 selects the default output device.
                    player.DeviceNumber = FindDevice(PlayDeviceName);
                    player.Init(reader);
                    player.Play();
                    // Polling every 50 ms keeps Speak blocked until playback stops.
                    while (player.PlaybackState == PlaybackState.Playing)
                    {
                        Thread.Sleep(50);
                    }
                }
            }
            catch (Exception)
            {
                // 再生デバイスが無い
            }
        }

        /// <summary>
        /// 音声ファイル保存
        /// </summary>
        public void Save(int id, ProdAvatorParams p, string text, string file)
        {
            // Writes the whole WAV, replacing any existing file at that path.
            File.WriteAllBytes(file, Synthesis(id, p, text));
        }

        private ProdAvatorParams AudioQuery(int id, string text)
        {
            // The text is escaped so that spaces and non-ASCII characters survive the query
            // string, and the body is empty because all inputs travel in the URI.
            var uri = string.Format("{0}/audio_query?text={1}&speaker={2}", BaseUri, Uri.EscapeDataString(text), id);
            return ReadJson<ProdAvatorParams>(Client.PostAsync(uri, new StringContent("")).Result);
        }

        private byte[] Synthesis(int id, ProdAvatorParams p, string text)
        {
            var query = AudioQuery(id, text);
            // The copy runs from the caller's parameters into the engine's query, so the engine's
            // own analysis of the text is kept and only the scales change.
            CopyScales(p, query);

            var serializer = new DataContractJsonSerializer(typeof(ProdAvatorParams));
            var body = new MemoryStream();
            serializer.WriteObject(body, query);
            var content = new StringContent(Encoding.UTF8.GetString(body.ToArray()), Encoding.UTF8, "application/json");

            using (var res = Client.PostAsync(string.Format("{0}/synthesis?speaker={1}", BaseUri, id), content).Result)
            {
                // A non-success status throws HttpRequestException.
                res.EnsureSuccessStatusCode();
                return res.Content.ReadAsByteArrayAsync().Result;
            }
        }

        private static void CopyScales(ProdAvatorParams from, ProdAvatorParams to)
        {
            to.speedScale = from.speedScale;
            to.pitchScale = from.pitchScale;
            to.intonationScale = from.intonationScale;
            to.volumeScale = from.volumeScale;
            to.prePhonemeLength = from.prePhonemeLength;
            to.postPhonemeLength = from.postPhonemeLength;
        }

        private static T ReadJson<T>(HttpResponseMessage res)
        {
            // The response is disposed even when the status check throws.
            using (res)
            {
                res.EnsureSuccessStatusCode();
                var serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(res.Content.ReadAsStreamAsync().Result);
            }
        }

        /// <summary>
        /// デバイス名から再生デバイス番号を求める（-1:既定のデバイス）
        /// </summary>
        private static int FindDevice(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            // Returns the first device whose product name matches exactly, and -1 when none does,
            // so an unknown name falls back to the default device.
            return Enumerable.Range(0, WaveOut.DeviceCount)
                .Where(i => WaveOut.GetCapabilities(i).ProductName == name)
                .DefaultIfEmpty(-1).First();
        }
    }
}

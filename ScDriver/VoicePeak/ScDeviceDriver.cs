/*
 * Drives a command-line speech program as a voice driver. The constructor runs it with
 * --list-narrator, then with --list-emotion for each narrator, and fills AvatorParams keyed by
 * driver CID. Later calls render speech to a WAV file using that narrator's current speed, pitch
 * and emotion values. Play renders to a temporary file, plays it through NAudio, deletes it and
 * returns the elapsed milliseconds, while Save writes straight to the caller's file. Every command
 * goes through RunVoicePeak, which returns the standard output lines and reports error output to
 * OnMessage.
 */
namespace ScDriver.VoicePeak
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using NAudio.Wave;
    using ScDriver;

    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        private const string DrvName = "VOICEPEAK.Driver@voicedriver.example";
        private const string DrvVersion = "20250601/a";
        private const string DrvProdName = "VOICEPEAK";
        private const int DrvTextMaxLength = 0;
        /// <summary>
        /// Caller offsets are added to this base, so a definition with FixedCid 3 becomes CID 9003,
        /// and the alias voice built at the end of the constructor sits at 9000 itself.
        /// </summary>
        private const int CidBase = 9000;
        /// <summary>
        /// Unlisted narrators get CIDs only while the counter stays below CidBase + 500 = 9500.
        /// </summary>
        private const int MaxAvators = 500;

        /// <summary>
        /// VOICEPEAK のコマンドライン（実行ファイル）。起動プログラムやテストが差し替える
        /// </summary>
        public static string VoicePeakPath { get; set; } = @"C:\Program Files\VOICEPEAK\voicepeak.exe";

        /// <summary>
        /// Holds a count of one, so Play calls run one at a time and PlayAsync tasks queue behind
        /// each other.
        /// </summary>
        public SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

        #region メッセージ
        /// <summary>
        /// コマンドのエラー出力と、0 以外の終了コードを知らせます。
        /// </summary>
        public delegate void CallEventHandlerMessage(string mess);

        /// <summary>
        /// Raised from RunVoicePeak once for each error-output line and once more for a non-zero
        /// exit code.
        /// </summary>
        public event CallEventHandlerMessage OnMessage;
        #endregion メッセージ

        /// <summary>
        /// The definitions in list are changed in place, so afterwards the caller's objects hold
        /// absolute CIDs rather than offsets.
        /// </summary>
        public ScDeviceDriver(ScSpeakerDefinition[] list)
        {
            ScDrvName = DrvName;
            ScDrvVersion = DrvVersion;
            ScDrvProdName = DrvProdName;
            ScDrvTextMaxLength = DrvTextMaxLength;
            ScCidBaseIndex = CidBase;

            // インスタンスの任意設定
            AvatorParams = new Dictionary<int, AvatorParam>();
            ScDrvSaveAction = EnumScDrvSaveAction.ApiUse;
            AvatorFixList = new ScSpeakerDefinition[0];

            // キャラクタリストを外部から渡された場合
            if (list != null && list.Length != 0)
            {
                AvatorFixList = list;
                foreach (var x in AvatorFixList)
                {
                    // cidを定義する
                    x.FixedCid += ScCidBaseIndex;
                }
            }

            // Stays false while narrators are collected and is set from the final voice count
            // after the try block.
            IsAlive = false;
            try
            {
                // 一覧に無いナレーターは、一覧の最大cidの次（CidBase+1 以上）から数える
                int index = 1 + AvatorFixList.Select(v => v.FixedCid).DefaultIfEmpty(CidBase).Max();

                // If the program cannot be started or any later step throws, control reaches the
                // catch below and every voice is dropped.
                var narrators = RunVoicePeak("--list-narrator", "");

                // The limit check only looks at index, and index advances only for unlisted
                // narrators, but once it reaches 9500 every later narrator is skipped, including
                // listed ones.
                for (int i = 0; i < narrators.Count; i++)
                {
                    // MaxAvatorsを超えたら終了
                    if (index >= CidBase + MaxAvators)
                    {
                        break;
                    }

                    AvatorParam w = new AvatorParam();
                    w.AvatorIndex = i;
                    w.DisplayIndex = int.MaxValue;
                    w.AvatorName = narrators[i];

                    // 特定のキャラは表示順などをカスタマイズしたい
                    var def = AvatorFixList.FirstOrDefault(v => v.AvatorName == w.AvatorName);
                    if (def != null)
                    {
                        w.FixedCid = def.FixedCid;
                        w.DisplayIndex = def.DisplayIndex;
                    }
                    else
                    {
                        // An unlisted narrator takes the next free CID, which always lies above
                        // every listed CID, so the two ranges cannot collide.
                        w.FixedCid = index;
                        w.IsOutsideCidList = true;
                        index++;
                    }
                    // Add throws if the CID is already present, for example when the same narrator
                    // name appears twice, and the catch then discards every voice.
                    AvatorParams.Add(w.FixedCid, w);

                    // 話速 50～200、ピッチ -300～300
                    w.VoiceEffects_default = new Dictionary<EnumVoiceEffect, EffectValueInfo>
                    {
                        [EnumVoiceEffect.speed] = new EffectValueInfo(100M, 50M, 200M, 1M),
                        [EnumVoiceEffect.pitch] = new EffectValueInfo(0M, -300M, 300M, 1M),
                    };
                    // Built as instances separate from the defaults so that ResetVoiceEffect can
                    // copy default values back into them.
                    w.VoiceEffects = new Dictionary<EnumVoiceEffect, EffectValueInfo>
                    {
                        [EnumVoiceEffect.speed] = new EffectValueInfo(100M, 50M, 200M, 1M),
                        [EnumVoiceEffect.pitch] = new EffectValueInfo(0M, -300M, 300M, 1M),
                    };

                    // 感情パラメータはナレーター毎に 0～100
                    w.VoiceEmotions_default = new Dictionary<string, EffectValueInfo>();
                    w.VoiceEmotions = new Dictionary<string, EffectValueInfo>();
                    // Starts one more process per narrator, and the narrator name is passed only
                    // to label any messages.
                    foreach (var emo in RunVoicePeak("--list-emotion " + Quote(w.AvatorName), w.AvatorName))
                    {
                        w.VoiceEmotions_default.Add(emo, new EffectValueInfo(0M, 0M, 100M, 1M));
                        w.VoiceEmotions.Add(emo, new EffectValueInfo(0M, 0M, 100M, 1M));
                    }
                }
            }
            catch (Exception)
            {
                AvatorParams.Clear();
            }

            // 1体でも登録できていること
            IsAlive = (AvatorParams.Count == 0) ? false : true;

            // A caller's entry at offset 0 already holds CidBase; that voice then stays there.
            if (IsAlive && !AvatorParams.ContainsKey(CidBase))
            {
                // 先頭のキャラクタを CID=CidBase に別名として登録する
                AvatorParam w = new AvatorParam();
                // The alias copies the first entry the dictionary enumerates and shares its effect
                // and emotion dictionaries by reference, so a change made through CID 9000 also
                // changes that voice.
                int firstcid = AvatorParams.First().Value.FixedCid;
                w.FixedCid = CidBase;
                w.AvatorIndex = AvatorParams[firstcid].AvatorIndex;
                w.DisplayIndex = 0;
                w.AvatorName = AvatorParams[firstcid].AvatorName;
                w.IsAliasCode = true;
                w.VoiceEffects = AvatorParams[firstcid].VoiceEffects;
                w.VoiceEmotions = AvatorParams[firstcid].VoiceEmotions;
                w.VoiceEffects_default = AvatorParams[firstcid].VoiceEffects_default;
                w.VoiceEmotions_default = AvatorParams[firstcid].VoiceEmotions_default;
                AvatorParams.Add(w.FixedCid, w);
            }
        }

        /// <summary>
        /// Repeated calls return at once because of the Disposed flag.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (Disposed == true)
            {
                return;
            }

            if (disposing == true)
            {
                // マネージリソースの解放処理を記述
                AvatorParams.Clear();
            }

            Disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// ConvertAvatorIndex runs before the semaphore is taken, so an unknown CID throws to the
        /// caller without leaving the semaphore held.
        /// </summary>
        public override double Play(int cid, string talkText)
        {
            // 未登録のcidはここで例外（セマフォを取る前）
            int index = ConvertAvatorIndex(cid);

            Semaphore.Wait();

            IsBusy = true;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // 一時WAVに保存して再生する（再生できる出力先が無ければ例外になるので握りつぶす）
            string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".wav");
            try
            {
                SaveWave(index, talkText, tempFile);
                using (var reader = new WaveFileReader(tempFile))
                using (var player = new WaveOutEvent())
                {
                    player.Init(reader);
                    player.Play();
                    // Polls every 50 ms until playback finishes, so the call blocks for the whole
                    // utterance.
                    while (player.PlaybackState == PlaybackState.Playing)
                    {
                        Thread.Sleep(50);
                    }
                }
            }
            catch (Exception)
            {

            }
            // Runs after the catch, so the temporary file is removed even when synthesis or
            // playback failed.
            File.Delete(tempFile);

            sw.Stop();

            IsBusy = false;
            Semaphore.Release();

            // The time covers both the program's synthesis and the playback.
            return sw.ElapsedMilliseconds;
        }

        public override double Play(int cid, string[] talkTexts)
        {
            // Lines are joined with no separator and spoken as one utterance.
            return Play(cid, string.Join("", talkTexts));
        }

        public override void PlayAsync(int cid, string talkText)
        {
            // Returns at once, and an exception inside the task, such as an unknown CID, never
            // reaches the caller.
            Task.Run(() => Play(cid, talkText));
        }

        public override void PlayAsync(int cid, string[] talkTexts)
        {
            Task.Run(() => Play(cid, talkTexts));
        }

        public override double Save(int cid, string talkText, string saveFilename)
        {
            int index = ConvertAvatorIndex(cid);

            try
            {
                // Failures are swallowed here, and 0 is returned either way.
                SaveWave(index, talkText, saveFilename);
            }
            catch (Exception)
            {

            }

            return 0;
        }

        public override double Save(int cid, string[] talkTexts, string saveFilename)
        {
            return Save(cid, string.Join("", talkTexts), saveFilename);
        }

        public override void ResetVoiceEmotion(int cid)
        {
            int index = ConvertAvatorIndex(cid);

            // Only the values are copied, so the current dictionaries keep their own instances and
            // ranges.
            foreach (var kvp in AvatorParams[index].VoiceEmotions_default)
            {
                AvatorParams[index].VoiceEmotions[kvp.Key].value = kvp.Value.value;
            }
        }

        public override void ResetVoiceEffect(int cid)
        {
            int index = ConvertAvatorIndex(cid);

            foreach (var kvp in AvatorParams[index].VoiceEffects_default)
            {
                AvatorParams[index].VoiceEffects[kvp.Key].value = kvp.Value.value;
            }
        }

        /// <summary>
        /// voicepeak -s TEXT -n NARRATOR -o FILE --speed N --pitch N -e name=value,...
        /// </summary>
        private void SaveWave(int avatorIndex, string talkText, string saveFilename)
        {
            var w = AvatorParams[avatorIndex];
            var args = new StringBuilder();
            args.AppendFormat("-s {0} -n {1} -o {2}", Quote(talkText), Quote(w.AvatorName), Quote(saveFilename));
            // The casts truncate the values, so a speed of 150.7 is sent as 150.
            args.AppendFormat(" --speed {0} --pitch {1}", (int)w.VoiceEffects[EnumVoiceEffect.speed].value, (int)w.VoiceEffects[EnumVoiceEffect.pitch].value);
            if (w.VoiceEmotions.Count != 0)
            {
                // Every emotion is sent, including those at 0, as one quoted list such as
                // "a=30,b=0".
                args.AppendFormat(" -e {0}", Quote(string.Join(",", w.VoiceEmotions.Select(x => string.Format("{0}={1}", x.Key, (int)x.Value.value)))));
            }
            RunVoicePeak(args.ToString(), w.AvatorName);
        }

        /// <summary>
        /// コマンドを実行して標準出力の行を返す。エラー出力の各行と 0 以外の終了コードは OnMessage へ
        /// </summary>
        private List<string> RunVoicePeak(string arguments, string narrator)
        {
            var psi = new ProcessStartInfo(VoicePeakPath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };
            using (var ps = Process.Start(psi))
            {
                // Error output is read asynchronously while standard output is read to the end, so
                // neither pipe can fill up and stall the process.
                var errors = ps.StandardError.ReadToEndAsync();
                var lines = ps.StandardOutput.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                ps.WaitForExit();

                foreach (var line in errors.Result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    OnMessage?.Invoke(string.Format("{0} [{1}] exit {2}: {3}", DrvProdName, narrator, ps.ExitCode, line));
                }
                if (ps.ExitCode != 0)
                {
                    OnMessage?.Invoke(string.Format("{0} [{1}] exit {2}", DrvProdName, narrator, ps.ExitCode));
                }
                // The output lines are returned even when the exit code is non-zero, and only
                // OnMessage reports that exit code.
                return lines;
            }
        }

        private static string Quote(string s)
        {
            // Wraps the text in double quotes and escapes inner quotes with a backslash, so a"b
            // becomes "a\"b".
            return "\"" + s.Replace("\"", "\\\"") + "\"";
        }
    }
}

/*
 * Drives a CeVIO AI Talker through a proxy object created in a separate AppDomain, and registers
 * each cast the Talker reports under an integer cid in AvatorParams. The constructor first checks
 * for a running editor window. It then builds the proxy and reads each cast's volume, speed, tone,
 * alpha, tone scale and emotion components, storing them as both default and live values. Play and
 * Save resolve the cid and take the one-slot semaphore. They then select the cast, push the live
 * effects and emotions to the proxy, and speak or save truncated text. Dispose unloads the domain
 * that holds the proxy.
 */
namespace ScDriver.CeVioAi
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using ScDriver;
    using ScDriver.CeVio;

    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        private const string DrvName = "CeVIOAI.Driver@voicedriver.example";
        private const string DrvVersion = "20250601/a";
        private const string DrvProdName = "CeVIO AI";
        private const int DrvTextMaxLength = 100;
        private const int CidBase = 3500;
        /// <summary>
        /// Unlisted casts get ids until the next one would reach CidBase + MaxAvators (4000). The
        /// loop then breaks, so any later casts are dropped too, listed or not.
        /// </summary>
        private const int MaxAvators = 500;
        private const string TalkerProgID = "CeVIO.Talk.RemoteService2.Talker2V40";

        /// <summary>
        /// The proxy lives in ProxyDomain, so every property access and call on it crosses the
        /// domain boundary.
        /// </summary>
        private CevioProxy CevioTalkProxy;
        private AppDomain ProxyDomain;
        /// <summary>
        /// One slot, so Play and Save on this driver run one at a time; the reset and select
        /// methods do not take it.
        /// </summary>
        public SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

        // 組み込みのキャスト表は持たない（呼出し側の一覧だけ）
        private ScSpeakerDefinition[] CeVIOAINames = new ScSpeakerDefinition[0];

        public ScDeviceDriver(ScSpeakerDefinition[] list)
        {
            ScDrvName = DrvName;
            ScDrvVersion = DrvVersion;
            ScDrvProdName = DrvProdName;
            ScDrvTextMaxLength = DrvTextMaxLength;
            ScCidBaseIndex = CidBase;

            // インスタンスの任意設定
            AvatorParams = new Dictionary<int, ScDriver.AvatorParam>();
            ScDrvSaveAction = EnumScDrvSaveAction.ApiUse;

            // キャラクタリストを外部から渡された場合
            if (list != null && list.Length != 0)
            {
                // The caller's array is stored and its FixedCid values are shifted in place.
                // Passing the same array to a second driver shifts them again, for example 5
                // becomes 3505 and then 7005.
                AvatorFixList = list;
                foreach (var x in AvatorFixList)
                {
                    // cidを定義する
                    x.FixedCid += ScCidBaseIndex;
                }
                CeVIOAINames = AvatorFixList;
            }

            IsAlive = false;
            // 最初にEditorウィンドが表示されているか調べる
            if (GetCeVIOAIEditorProcess())
            {
                // 一覧に無いキャストは、一覧の最大cidの次（CidBase+1 以上）から数える
                int index = 1 + CeVIOAINames.Select(v => v.FixedCid).DefaultIfEmpty(CidBase).Max();
                // With no caller list, DefaultIfEmpty yields CidBase, so the first unlisted cast
                // gets 3501; with a highest listed cid of 3520 it gets 3521.
                try
                {
                    // ドメインを作成し、CeVIO AI の Talker を扱うプロキシをそこに生成する
                    ProxyDomain = AppDomain.CreateDomain("SeikaCenterCevioAIPlugin");
                    // TalkerProgID is passed as the proxy's constructor argument; any failure here
                    // or in the loop below lands in the catch, which empties the table.
                    CevioTalkProxy = (CevioProxy)ProxyDomain.CreateInstanceAndUnwrap(
                            typeof(CevioProxy).Assembly.FullName,
                            typeof(CevioProxy).FullName,
                            false, BindingFlags.Default, null, new object[] { TalkerProgID }, null, null);

                    // Read once up front; the cast index stored below is the position in this
                    // array.
                    var casts = CevioTalkProxy.AvailableCasts;

                    for (int i = 0; i < casts.Length; i++)
                    {
                        // MaxAvatorsを超えたら終了
                        if (index >= CidBase + MaxAvators)
                        {
                            break;
                        }
                        // キャストを選んでから、そのキャストの値を読む
                        CevioTalkProxy.Cast = casts[i];

                        AvatorParam w = new AvatorParam();

                        w.AvatorIndex = i;
                        // Unlisted casts keep int.MaxValue as their display index; listed casts
                        // take theirs from the definition.
                        w.DisplayIndex = int.MaxValue;
                        w.AvatorName = casts[i];

                        // 特定のキャラは表示順などをカスタマイズしたい
                        var def = CeVIOAINames.FirstOrDefault(v => v.AvatorName == w.AvatorName);
                        // Only exact name matches count, and a name repeated in the list resolves
                        // to its first entry.
                        if (def != null)
                        {
                            w.FixedCid = def.FixedCid;
                            w.DisplayIndex = def.DisplayIndex;
                        }
                        else
                        {
                            w.FixedCid = index;
                            w.IsOutsideCidList = true;
                            // The counter advances only for unlisted casts, so listed casts keep
                            // their fixed cids whatever order the Talker reports them in.
                            index++;
                        }
                        // Add throws on a duplicate cid, for example when two casts map to the
                        // same listed id, and the catch then clears every cast.
                        AvatorParams.Add(w.FixedCid, w);

                        // Defaults and live values are separate EffectValueInfo objects built from
                        // the same reads, so a reset can copy one into the other.
                        w.VoiceEffects_default = new Dictionary<EnumVoiceEffect, EffectValueInfo>
                        {
                            [EnumVoiceEffect.volume] = new EffectValueInfo((decimal)CevioTalkProxy.Volume, 0.0M, 100.0M, 1.00M),
                            [EnumVoiceEffect.speed] = new EffectValueInfo((decimal)CevioTalkProxy.Speed, 0.0M, 100.0M, 1.00M),
                            [EnumVoiceEffect.pitch] = new EffectValueInfo((decimal)CevioTalkProxy.Tone, 0.0M, 100.0M, 1.00M),
                            [EnumVoiceEffect.alpha] = new EffectValueInfo((decimal)CevioTalkProxy.Alpha, 0.0M, 100.0M, 1.00M),
                            [EnumVoiceEffect.intonation] = new EffectValueInfo((decimal)CevioTalkProxy.ToneScale, 0.0M, 100.0M, 1.00M),
                        };

                        w.VoiceEffects = new Dictionary<EnumVoiceEffect, EffectValueInfo>
                        {
                            [EnumVoiceEffect.volume] = new EffectValueInfo((decimal)CevioTalkProxy.Volume, 0.0M, 100.0M, 1.00M),
                            [EnumVoiceEffect.speed] = new EffectValueInfo((decimal)CevioTalkProxy.Speed, 0.0M, 100.0M, 1.00M),
                            [EnumVoiceEffect.pitch] = new EffectValueInfo((decimal)CevioTalkProxy.Tone, 0.0M, 100.0M, 1.00M),
                            [EnumVoiceEffect.alpha] = new EffectValueInfo((decimal)CevioTalkProxy.Alpha, 0.0M, 100.0M, 1.00M),
                            [EnumVoiceEffect.intonation] = new EffectValueInfo((decimal)CevioTalkProxy.ToneScale, 0.0M, 100.0M, 1.00M),
                        };

                        // 感情パラメータ
                        w.VoiceEmotions_default = new Dictionary<string, EffectValueInfo>();
                        w.VoiceEmotions = new Dictionary<string, EffectValueInfo>();
                        // Emotion components are read for the cast selected above, so each cast
                        // gets its own set of keys.
                        foreach (var kvp in CevioTalkProxy.Components)
                        {
                            w.VoiceEmotions_default.Add(kvp.Key, new EffectValueInfo((decimal)kvp.Value, 0.00M, 100.0M, 1.00M));
                            w.VoiceEmotions.Add(kvp.Key, new EffectValueInfo((decimal)kvp.Value, 0.00M, 100.0M, 1.00M));
                        }
                    }
                }
                catch (Exception)
                {
                    // A partial table is never kept; the driver ends up not alive.
                    AvatorParams.Clear();
                }
            }

            // 1体でも登録できていること
            IsAlive = (AvatorParams.Count == 0) ? false : true;

            // A caller's entry at offset 0 already holds CidBase; that cast then stays there.
            if (IsAlive && !AvatorParams.ContainsKey(CidBase))
            {
                // 先頭のキャラクタを CID=CidBase に別名として登録する
                AvatorParam w = new AvatorParam();
                // The alias copies the first entry the dictionary enumerates. It shares that
                // cast's effect and emotion dictionaries by reference, so a change made through
                // either cid shows under both.
                int firstcid = AvatorParams.First().Value.FixedCid;
                w.FixedCid = CidBase;
                // Unlike the other entries, this AvatorIndex is the table size at that moment, not
                // a position in the cast array.
                w.AvatorIndex = AvatorParams.Count;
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
        /// Repeated calls do nothing once Disposed is set. The domain is unloaded only when
        /// disposing is true, and the proxy becomes unusable after that.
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
                if (ProxyDomain != null)
                {
                    AppDomain.Unload(ProxyDomain);
                }
            }

            Disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Checks up to three times, sleeping 500 ms between checks but not after the last one, so
        /// a missing editor costs about one second. A match needs a window handle and a title of at
        /// least one character followed by " - CeVIO AI".
        /// </summary>
        private bool GetCeVIOAIEditorProcess()
        {
            // タイトルバーのスタイル
            string cevioAIStyle = @"^.+ - CeVIO AI$";
            string processName = @"CeVIO AI";

            int max = 3;
            int interval = 500;

            for (int i = 0; i < max; i++)
            {
                // プロセスの起動状態により遅延生成中が入るため、タイトルが揃うまで待つ
                if (Process.GetProcessesByName(processName)
                        .Any(ps => ps.MainWindowHandle != IntPtr.Zero && Regex.IsMatch(ps.MainWindowTitle, cevioAIStyle)))
                {
                    return true;
                }
                // インターバルを置いて再検査
                if (i < max - 1)
                {
                    Thread.Sleep(interval);
                }
            }

            return false;
        }

        public override double Play(int cid, string talkText)
        {
            return Play(cid, new string[] { talkText });
        }

        /// <summary>
        /// Each text is truncated separately and spoken in its own Speak call, in array order. The
        /// returned milliseconds cover only the speaking, because the stopwatch starts after the
        /// cast and its parameters are applied.
        /// </summary>
        public override double Play(int cid, string[] talkTexts)
        {
            // 未登録のcidはここで例外（セマフォを取る前）
            int index = ConvertAvatorIndex(cid);

            Semaphore.Wait();

            IsBusy = true;

            Stopwatch sw = new Stopwatch();

            try
            {
                AvatorSelect(index);
                ApplyEffectParameters(index);
                ApplyEmotionParameters(index);

                sw.Start();

                foreach (string talkText in talkTexts)
                {
                    // A 150-character text with a limit of 100 speaks its first 100 characters,
                    // and the other 50 are dropped.
                    int minlength = (talkText.Length > ScDriverTextMaxLength) ? ScDriverTextMaxLength : talkText.Length;

                    CevioTalkProxy.Speak(talkText.Substring(0, minlength));
                }
            }
            finally
            {
                sw.Stop();

                IsBusy = false;
                Semaphore.Release();
            }

            return sw.ElapsedMilliseconds;
        }

        public override void PlayAsync(int cid, string talkText)
        {
            PlayAsync(cid, new string[] { talkText });
        }

        public override void PlayAsync(int cid, string[] talkTexts)
        {
            // Returns at once; an exception from Play, such as an unknown cid, stays inside the
            // task and is not seen by the caller.
            Task.Run(() => Play(cid, talkTexts));
        }

        public override double Save(int cid, string talkText, string saveFilename)
        {
            return Save(cid, new string[] { talkText }, saveFilename);
        }

        /// <summary>
        /// Unlike Play, the parts are joined with no separator and truncated as a whole before one
        /// save. The return value is 0 whenever no exception is thrown.
        /// </summary>
        public override double Save(int cid, string[] talkTexts, string saveFilename)
        {
            int index = ConvertAvatorIndex(cid);

            Semaphore.Wait();

            IsBusy = true;

            try
            {
                AvatorSelect(index);
                ApplyEffectParameters(index);
                ApplyEmotionParameters(index);

                string s = string.Join("", talkTexts);
                // Three 40-character parts make 120 characters, and only the first 100 are saved.
                int minlength = (s.Length > ScDriverTextMaxLength) ? ScDriverTextMaxLength : s.Length;

                CevioTalkProxy.Save(s.Substring(0, minlength), saveFilename);
            }
            finally
            {
                IsBusy = false;
                Semaphore.Release();
            }

            return 0;
        }

        /// <summary>
        /// Copies each default value into the live entry with the same key, then pushes all live
        /// emotions to the proxy for the currently selected cast.
        /// </summary>
        public override void ResetVoiceEmotion(int cid)
        {
            int index = ConvertAvatorIndex(cid);

            foreach (var kvp in AvatorParams[index].VoiceEmotions_default)
            {
                AvatorParams[index].VoiceEmotions[kvp.Key].value = kvp.Value.value;
            }
            ApplyEmotionParameters(index);
        }

        public override void ResetVoiceEffect(int cid)
        {
            int index = ConvertAvatorIndex(cid);

            foreach (var kvp in AvatorParams[index].VoiceEffects_default)
            {
                AvatorParams[index].VoiceEffects[kvp.Key].value = kvp.Value.value;
            }
            ApplyEffectParameters(index);
        }

        /// <summary>
        /// Only selects the cast in the proxy; the stored effects and emotions are pushed on the
        /// next Play or Save.
        /// </summary>
        public override void SetAvator(int cid)
        {
            // キャラクターを選択する
            int index = ConvertAvatorIndex(cid);
            AvatorSelect(index);
        }

        private void AvatorSelect(int avatorIndex)
        {
            // キャラクターを選択する
            CevioTalkProxy.Cast = AvatorParams[avatorIndex].AvatorName;
        }

        private void ApplyEmotionParameters(int avatorIndex)
        {
            // 感情表現
            foreach (var x in AvatorParams[avatorIndex].VoiceEmotions)
            {
                // The decimal value is cast to uint, which drops any fraction, so 50.7 is sent as
                // 50.
                CevioTalkProxy.SetComponent(x.Key, (uint)x.Value.value);
            }
        }

        private void ApplyEffectParameters(int avatorIndex)
        {
            foreach (var x in AvatorParams[avatorIndex].VoiceEffects)
            {
                // Keys other than these five are skipped without error.
                switch (x.Key)
                {
                    case EnumVoiceEffect.volume:
                        CevioTalkProxy.Volume = (uint)x.Value.value;
                        break;
                    case EnumVoiceEffect.speed:
                        CevioTalkProxy.Speed = (uint)x.Value.value;
                        break;
                    case EnumVoiceEffect.pitch:
                        CevioTalkProxy.Tone = (uint)x.Value.value;
                        break;
                    case EnumVoiceEffect.alpha:
                        CevioTalkProxy.Alpha = (uint)x.Value.value;
                        break;
                    case EnumVoiceEffect.intonation:
                        CevioTalkProxy.ToneScale = (uint)x.Value.value;
                        break;
                }
            }
        }
    }
}

/*
 * Exposes the SAPI voices listed by Sapi5Proxy as avatars with fixed CIDs from CidBase+1, plus an
 * alias of the first voice at CidBase. The constructor fills AvatorParams and sets IsAlive. Play
 * and Save then take the semaphore, select the voice on the shared proxy, push the stored volume
 * and rate into it, and either speak or write a file. Voice, volume and rate live on the one
 * proxy, so every call re-applies them before it speaks.
 */
namespace ScDriver.SAPI5
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ScDriver;

    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        private const string DrvName = "SAPI5.Driver@voicedriver.example";
        private const string DrvVersion = "20250601/a";
        private const string DrvProdName = "SAPI5";
        private const int DrvTextMaxLength = 0;
        private const int CidBase = 9500;
        private const int MaxAvators = 500;

        /// <summary>
        /// The one proxy shared by all voices, whose Voice, Volume and Rate hold the current state;
        /// it stays null if its construction throws.
        /// </summary>
        private Sapi5Proxy SapiTalkProxy;
        /// <summary>
        /// Held for the whole of each Play or Save, so that one call's selection, effect push and
        /// speech never interleave with another's.
        /// </summary>
        public SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

        public ScDeviceDriver()
        {
            ScDrvName = DrvName;
            ScDrvVersion = DrvVersion;
            ScDrvProdName = DrvProdName;
            ScDrvTextMaxLength = DrvTextMaxLength;
            ScCidBaseIndex = CidBase;

            // インスタンスの任意設定
            AvatorParams = new Dictionary<int, AvatorParam>();
            ScDrvSaveAction = EnumScDrvSaveAction.ApiUse;

            IsAlive = false;
            try
            {
                // COM が使えない環境ではここで例外になり、利用不可のまま
                SapiTalkProxy = new Sapi5Proxy();

                var voices = SapiTalkProxy.AvailableVoices;

                // インストール済みの声を CidBase+1 から順に数える
                for (int i = 0; i < voices.Length && i + 1 < MaxAvators; i++)
                {
                    // 声を選んでから、その声の値を読む
                    SapiTalkProxy.Voice = i;

                    // The i + 1 < MaxAvators bound caps registration at 499 voices, CidBase+1 to
                    // CidBase+499; with three installed voices the CIDs are 9501, 9502 and 9503.
                    AvatorParam w = new AvatorParam();
                    w.AvatorIndex = i;
                    w.DisplayIndex = int.MaxValue;
                    w.AvatorName = voices[i];
                    w.FixedCid = CidBase + 1 + i;
                    w.IsOutsideCidList = true;
                    // The entry is added before its tables are filled; the dictionary holds this
                    // same object, so the assignments below still reach it.
                    AvatorParams.Add(w.FixedCid, w);

                    // 音量 0～100、話速 -10～10
                    w.VoiceEffects_default = new Dictionary<EnumVoiceEffect, EffectValueInfo>
                    {
                        [EnumVoiceEffect.volume] = new EffectValueInfo(SapiTalkProxy.Volume, 0M, 100M, 1M),
                        [EnumVoiceEffect.speed] = new EffectValueInfo(SapiTalkProxy.Rate, -10M, 10M, 1M),
                    };
                    // A second dictionary built from the same readings, taken after Voice = i
                    // selected this voice, so edits to current values leave the defaults for
                    // ResetVoiceEffect untouched.
                    w.VoiceEffects = new Dictionary<EnumVoiceEffect, EffectValueInfo>
                    {
                        [EnumVoiceEffect.volume] = new EffectValueInfo(SapiTalkProxy.Volume, 0M, 100M, 1M),
                        [EnumVoiceEffect.speed] = new EffectValueInfo(SapiTalkProxy.Rate, -10M, 10M, 1M),
                    };

                    // 感情パラメータは無い
                    w.VoiceEmotions_default = new Dictionary<string, EffectValueInfo>();
                    w.VoiceEmotions = new Dictionary<string, EffectValueInfo>();
                }
            }
            catch (Exception)
            {
                // A failure at any point, even partway through the loop, drops every voice
                // registered so far.
                AvatorParams.Clear();
            }

            // 1体でも登録できていること
            IsAlive = (AvatorParams.Count == 0) ? false : true;

            if (IsAlive)
            {
                // 先頭の声を CID=CidBase に別名として登録する
                AvatorParam w = new AvatorParam();
                // The alias takes the first entry the dictionary enumerates and shares that
                // voice's effect and emotion dictionaries, so a change made through CidBase also
                // changes that voice, and the reverse.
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

        public override double Play(int cid, string talkText)
        {
            return Play(cid, new string[] { talkText });
        }

        public override double Play(int cid, string[] talkTexts)
        {
            // 未登録のcidはここで例外（セマフォを取る前）
            int index = ConvertAvatorIndex(cid);

            // Taken only after the cid check, so an unknown cid throws without holding the
            // semaphore; on every later path the finally releases it.
            Semaphore.Wait();

            IsBusy = true;

            Stopwatch sw = new Stopwatch();

            try
            {
                AvatorSelect(index);
                ApplyEffectParameters(index);

                // Timing starts after selection and effect push, so the returned milliseconds
                // cover only the Speak calls.
                sw.Start();

                foreach (string talkText in talkTexts)
                {
                    // Each text is its own Speak call, whereas Save joins them into one string.
                    SapiTalkProxy.Speak(talkText);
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
            // The task is not returned, so the caller has nothing to wait on or read errors from;
            // overlapping calls queue on the semaphore.
            Task.Run(() => Play(cid, talkTexts));
        }

        public override double Save(int cid, string talkText, string saveFilename)
        {
            return Save(cid, new string[] { talkText }, saveFilename);
        }

        public override double Save(int cid, string[] talkTexts, string saveFilename)
        {
            int index = ConvertAvatorIndex(cid);

            Semaphore.Wait();

            IsBusy = true;

            try
            {
                AvatorSelect(index);
                ApplyEffectParameters(index);

                // 出力先を一時的にファイルへ切り替えるので、再生とは同時に行わない
                SapiTalkProxy.Save(string.Join("", talkTexts), saveFilename);
            }
            finally
            {
                IsBusy = false;
                Semaphore.Release();
            }

            // Always 0, since no time is measured for a save.
            return 0;
        }

        public override void ResetVoiceEffect(int cid)
        {
            int index = ConvertAvatorIndex(cid);

            // Only the values are copied back; the current entries keep their own min, max and
            // step.
            foreach (var kvp in AvatorParams[index].VoiceEffects_default)
            {
                AvatorParams[index].VoiceEffects[kvp.Key].value = kvp.Value.value;
            }
            ApplyEffectParameters(index);
        }

        public override void SetAvator(int cid)
        {
            // 声を選択する
            int index = ConvertAvatorIndex(cid);
            AvatorSelect(index);
        }

        private void AvatorSelect(int avatorIndex)
        {
            // The stored AvatorIndex is the proxy's voice position, so the alias at CidBase
            // selects the same voice as its original.
            SapiTalkProxy.Voice = AvatorParams[avatorIndex].AvatorIndex;
        }

        private void ApplyEffectParameters(int avatorIndex)
        {
            foreach (var x in AvatorParams[avatorIndex].VoiceEffects)
            {
                switch (x.Key)
                {
                    case EnumVoiceEffect.volume:
                        // The decimal is truncated to int, so 5.7 becomes 5; keys other than
                        // volume and speed are ignored.
                        SapiTalkProxy.Volume = (int)x.Value.value;
                        break;
                    case EnumVoiceEffect.speed:
                        SapiTalkProxy.Rate = (int)x.Value.value;
                        break;
                }
            }
        }
    }
}

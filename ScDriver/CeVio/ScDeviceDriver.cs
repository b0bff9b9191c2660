/*
 * Drives CeVIO talk voices through a proxy object that is created inside a separate AppDomain. The
 * constructor first looks for a running editor window. It then builds AvatorParams, a table keyed
 * by cid that holds each available cast's name and its current and default effect and emotion
 * values, and adds an alias entry at CidBase. Play, PlayAsync and Save all take the shared
 * Semaphore, select the cast, push the stored effect and emotion values into the proxy, and only
 * then speak or save truncated text. The Reset methods copy defaults back into the stored values,
 * and Dispose unloads the proxy's AppDomain.
 */
namespace ScDriver.CeVio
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

    /// <summary>
    /// Every public method turns the incoming cid into a key with ConvertAvatorIndex and uses that
    /// key to index AvatorParams, so the table built in the constructor decides which cids work at
    /// all.
    /// </summary>
    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        private const string DrvName = "CeVIOCS.Driver@voicedriver.example";
        private const string DrvVersion = "20240421/c";
        private const string DrvProdName = "CeVIO";
        private const int DrvTextMaxLength = 100;
        /// <summary>
        /// cids are CidBase plus an offset: 3001–3005 for the built-in names, and auto-numbered
        /// cids from CidBase + SplitLine (3050) up to, but not including, CidBase + MaxAvators
        /// (3100).
        /// </summary>
        private const int CidBase = 3000;
        private const int MaxAvators = 100;
        private const int SplitLine = 50;

        /// <summary>
        /// Holds the object returned by CreateInstanceAndUnwrap for the CevioProxy created in
        /// ProxyDomain; every cast change, parameter write, speak and save goes through it.
        /// </summary>
        private CevioProxy CevioTalkProxy;
        /// <summary>
        /// Kept so that Dispose can unload the domain the proxy was created in.
        /// </summary>
        private AppDomain ProxyDomain;
        /// <summary>
        /// Count of one, so only one speak or save at a time can select a cast and set its
        /// parameters on the shared proxy.
        /// </summary>
        public SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Default name table used to give known casts fixed cids and display order; a non-empty
        /// caller list replaces it in the constructor.
        /// </summary>
        private ScSpeakerDefinition[] CeVIO2Names = new ScSpeakerDefinition[]
        {
            new ScSpeakerDefinition(0, "さとうささら", CidBase+1),
            new ScSpeakerDefinition(0, "すずきつづみ", CidBase+2),
            new ScSpeakerDefinition(0, "タカハシ", CidBase+3),
            new ScSpeakerDefinition(0, "ONE", CidBase+4),
            new ScSpeakerDefinition(0, "IA", CidBase+5),
        };



        /// <summary>
        /// All discovery runs here. IsAlive ends true only if at least one cast was registered, and
        /// an exception inside the discovery try block leaves AvatorParams empty instead of
        /// propagating.
        /// </summary>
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
                // The caller's objects are changed in place, so an entry passed with FixedCid 4
                // leaves the constructor holding 3004.
                AvatorFixList = list;
                foreach (var x in AvatorFixList)
                {
                    // cidを定義する
                    x.FixedCid += ScCidBaseIndex;
                }
            }

            // キャラクタリストを更新
            if (AvatorFixList != null && AvatorFixList.Length != 0)
            {
                // From here on the caller's list replaces the built-in names for cid and
                // display-order lookup.
                CeVIO2Names = AvatorFixList;
            }
            
            // 可能なindexを探して回る
            IsAlive = false;
            // 最初にEditorウィンドが表示されているか調べる
            if (GetCeVIOEditorProcess())
            {
                ScSpeakerDefinition def = null;
                // With the built-in names the largest FixedCid is 3005, so index starts at 3006
                // and is then raised to 3050; a caller list whose largest cid is 3060 would start
                // it at 3061 instead.
                int index = 1 + CeVIO2Names.Select(v => v.FixedCid).Max();
                // CeVIO2CS用のFixCIDは3050から3099までしか使いませんよ
                if (index < CidBase + SplitLine)
                {
                    index = CidBase + SplitLine;
                }
                try
                {
                    // ドメインを作成する
                    ProxyDomain = AppDomain.CreateDomain("SeikaCenterCevioPlugin");
                    // 新しいドメインにプロキシクラスのインスタンスを生成する

                    CevioTalkProxy = (CevioProxy)ProxyDomain.CreateInstanceAndUnwrap(
                            Assembly.GetExecutingAssembly().FullName,
                            typeof(CevioProxy).FullName);
                    

                    // The proxy's Cast is set before its Volume, Speed, Tone, Alpha, ToneScale and
                    // Components are read, so each set of readings follows the selection of
                    // casts[i].
                    var casts = CevioTalkProxy.AvailableCasts;

                    if (casts.Length != 0)
                    {
                        for (int i = 0; i < casts.Length; i++)
                        {
                            // MaxAvatorsを超えたら終了
                            if (index >= CidBase + MaxAvators)
                            {
                                break;
                            }
                            CevioTalkProxy.Cast = casts[i];
                                                        
                            AvatorParam w = new AvatorParam();

                            // Position of the cast in AvailableCasts; the alias entry added later
                            // takes AvatorParams.Count instead.
                            w.AvatorIndex = i;
                            // Casts missing from the name table keep int.MaxValue as their display
                            // position.
                            w.DisplayIndex = int.MaxValue;
                            w.AvatorName = casts[i];

                            // 特定のキャラは表示順などをカスタマイズしたい
                            try
                            {
                                // First throws when no entry has exactly this name; the catch then
                                // treats the cast as unlisted and gives it the next auto cid.
                                def = CeVIO2Names.Where(v => v.AvatorName == w.AvatorName).First();
                                w.FixedCid = def.FixedCid;
                                w.DisplayIndex = def.DisplayIndex;
                            }
                            catch (Exception)
                            {
                                w.FixedCid = index;
                                w.IsOutsideCidList = true;
                                index++;
                            }
                            // Add throws on a cid that is already present, for example two
                            // name-table entries sharing a FixedCid, and the outer catch then
                            // empties the whole table.
                            AvatorParams.Add(w.FixedCid, w);

                            // Defaults and current values are built as separate objects from the
                            // same readings, each with bounds 0 and 100 and step 1, so
                            // ResetVoiceEffect can copy values from one set into the other.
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
                                [EnumVoiceEffect.intonation] = new EffectValueInfo((decimal)CevioTalkProxy.ToneScale, 0.0M, 100.0M, 1.00M)
                            };

                            w.VoiceEmotions_default = new Dictionary<string, EffectValueInfo>();
                            w.VoiceEmotions = new Dictionary<string, EffectValueInfo>();
                            // Each component name from the proxy becomes an emotion key, stored
                            // once as a default and once as a current value.
                            var lcomp = CevioTalkProxy.Components;
                            if (0 < lcomp.Count)
                            {
                                foreach (var kvp in lcomp)
                                {
                                    w.VoiceEmotions_default.Add(kvp.Key, new EffectValueInfo((decimal)kvp.Value, 0.00M, 100.0M, 1.00M));
                                    w.VoiceEmotions.Add(kvp.Key, new EffectValueInfo((decimal)kvp.Value, 0.00M, 100.0M, 1.00M));
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure while creating the domain or proxy, or while reading any cast,
                    // leaves no casts at all, so IsAlive below becomes false.
                    AvatorParams.Clear();
                }
            }
            else
            {
                // No matching editor window was found, so the driver registers nothing.
                AvatorParams.Clear();
            }


            // 1体でも登録できていること
            IsAlive = (AvatorParams.Count == 0) ? false : true;

            // A caller's entry at offset 0 already holds CidBase; that cast then stays there.
            if (IsAlive && !AvatorParams.ContainsKey(CidBase))
            {
                // 先頭のキャラクタを CID=CidBase に別名として登録する
                AvatorParam w = new AvatorParam();
                // The cast aliased is whichever entry First() yields from the dictionary.
                int firstcid = AvatorParams.First().Value.FixedCid;
                w.FixedCid = CidBase;
                // With three casts registered, the alias gets AvatorIndex 3.
                w.AvatorIndex = AvatorParams.Count;
                w.DisplayIndex = 0;
                w.AvatorName = AvatorParams[firstcid].AvatorName;
                w.IsAliasCode = true;
                // The alias shares the same dictionary objects as that cast, so setting or
                // resetting values through CidBase also changes the original cast, and the
                // reverse.
                w.VoiceEffects = AvatorParams[firstcid].VoiceEffects;
                w.VoiceEmotions = AvatorParams[firstcid].VoiceEmotions;
                w.VoiceEffects_default = AvatorParams[firstcid].VoiceEffects_default;
                w.VoiceEmotions_default = AvatorParams[firstcid].VoiceEmotions_default;
                AvatorParams.Add(w.FixedCid, w);
            }
        }

        /// <summary>
        /// Guarded by Disposed, so a second call does nothing; the table is cleared and the domain
        /// is unloaded only when disposing is true.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (Disposed == true)
            {
                return;
            }

            // マネージリソースとアンマネージリソースの解放処理を記述
            if (disposing == true)
            {
                // マネージリソースの解放処理を記述
                AvatorParams.Clear();
                if (ProxyDomain != null)
                {
                    // Unloading the domain also unloads the proxy object created in it.
                    AppDomain.Unload(ProxyDomain);
                }
            }

            Disposed = true;
        }


        /// <summary>
        /// Always passes true, so managed cleanup runs.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Makes up to three passes over all processes with 500 ms between them, so a missing
        /// editor costs about one second of sleeping. A process must have a main window and exactly
        /// this name; a 64-bit host accepts only a CS7 title and a 32-bit host only a CS6 one.
        /// </summary>
        private bool GetCeVIOEditorProcess()
        {
            // タイトルバーのスタイル
            string cevio6Style = @"^.+ - CeVIO CS6$";
            // Matches a title such as "Project - CeVIO CS7": at least one character, then " -
            // CeVIO CS7" at the very end.
            string cevio7Style = @"^.+ - CeVIO CS7$";
            string processName = @"CeVIO Creative Studio";

            int max = 3;
            int interval = 500;
            bool found = false;

            for (int i = 0; i < max; i++)
            {
                // The using block disposes each Process, including when break leaves the loop.
                foreach (var ps in Process.GetProcesses())
                using (ps)
                {
                    if (ps.MainWindowHandle != IntPtr.Zero)
                    {
                        if (ps.ProcessName == processName)
                        {
                            // プロセスの起動状態により遅延生成中が入るためスキップする
                            if (Environment.Is64BitProcess == true)
                            {
                                if (Regex.IsMatch(ps.MainWindowTitle, cevio7Style) == false)
                                {
                                    // Moves on to the next process, which gives the same result as
                                    // the 32-bit branch simply not matching.
                                    continue;
                                }
                                else
                                {
                                    found = true;
                                    // Leaves only the process loop; found then ends the outer
                                    // retry loop.
                                    break;
                                }
                            }
                            else
                            {
                                if (Regex.IsMatch(ps.MainWindowTitle, cevio6Style) == true)
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (found == true)
                {
                    break;
                }
                else
                {
                    // インターバルを置いて再検査（CeVIOEditor/Proの場合は未起動から起動の過程で途中0が見えてしまう事象を回避）
                    if (i < max - 1)
                    {
                        // There is no sleep after the last pass, so a failed check returns
                        // straight away.
                        Thread.Sleep(interval);
                    }
                }
            }

            return found;
        }



        /// <summary>
        /// Returns the milliseconds spent in Speak only, because the stopwatch starts after the
        /// cast and parameters are applied. An exception from any step propagates after the
        /// semaphore is released, and no value is returned.
        /// </summary>
        public override double Play(int cid, string talkText)
        {
            Semaphore.Wait();

            IsBusy = true;

            Stopwatch sw = new Stopwatch();

            try
            {
                // cid未登録で呼び出され時はCidBaseAliasで再生する
                int index = ConvertAvatorIndex(cid);

                AvatorSelect(index);
                ApplyEffectParameters(index);
                ApplyEmotionParameters(index);

                sw.Start();

                // A 150-character text with a limit of 100 speaks its first 100 characters; a
                // shorter text is spoken whole.
                int minlength = (talkText.Length > ScDriverTextMaxLength) ? ScDriverTextMaxLength : talkText.Length;

                CevioTalkProxy.Speak(talkText.Substring(0, minlength));

            }
            finally
            {
                sw.Stop();

                IsBusy = false;

                Semaphore.Release();
            }

            return sw.ElapsedMilliseconds;

        }

        /// <summary>
        /// The cast and parameters are applied once for all texts. Each text is cut to the limit on
        /// its own and spoken in order, and the returned time covers all of them.
        /// </summary>
        public override double Play(int cid, string[] talkTexts)
        {
            Semaphore.Wait();

            IsBusy = true;

            Stopwatch sw = new Stopwatch();

            try
            {
                // cid未登録で呼び出され時はCidBaseAliasで再生する
                int index = ConvertAvatorIndex(cid);

                AvatorSelect(index);
                ApplyEffectParameters(index);
                ApplyEmotionParameters(index);

                sw.Start();

                foreach (string talkText in talkTexts)
                {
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

        /// <summary>
        /// Returns at once. The task waits for the semaphore, so it runs after any speak or save
        /// holding it, but SemaphoreSlim gives no order among several waiting tasks. Exceptions are
        /// swallowed, so a failure such as a null text passes silently.
        /// </summary>
        public override void PlayAsync(int cid, string talkText)
        {
            Task.Run(() =>
            {
                Semaphore.Wait();

                IsBusy = true;

                try
                {
                    // cid未登録で呼び出され時はCidBaseAliasで再生する
                    int index = ConvertAvatorIndex(cid);

                    AvatorSelect(index);
                    ApplyEffectParameters(index);
                    ApplyEmotionParameters(index);

                    int minlength = (talkText.Length > ScDriverTextMaxLength) ? ScDriverTextMaxLength : talkText.Length;

                    CevioTalkProxy.Speak(talkText.Substring(0, minlength));

                }
                catch(Exception)
                {

                }
                finally
                {
                    IsBusy = false;
                    Semaphore.Release();
                }

                return;
            });
        }
        /// <summary>
        /// Same queuing and silent failure as the single-text version, with the cast and parameters
        /// applied once before the texts are spoken in order.
        /// </summary>
        public override void PlayAsync(int cid, string[] talkTexts)
        {
            Task.Run(() =>
            {
                Semaphore.Wait();
                                
                IsBusy = true;

                try
                {
                    // cid未登録で呼び出され時はCidBaseAliasで再生する
                    int index = ConvertAvatorIndex(cid);

                    AvatorSelect(index);
                    ApplyEffectParameters(index);
                    ApplyEmotionParameters(index);

                    foreach (string talkText in talkTexts)
                    {
                        int minlength = (talkText.Length > ScDriverTextMaxLength) ? ScDriverTextMaxLength : talkText.Length;

                        CevioTalkProxy.Speak(talkText.Substring(0, minlength));
                    }
                }
                catch (Exception)
                {

                }
                finally
                {
                    IsBusy = false;
                    Semaphore.Release();
                }

                return;
            });
        }


        /// <summary>
        /// Save takes the same semaphore as Play, so it cannot change the cast and parameters
        /// while a Play is speaking.
        /// </summary>
        public override double Save(int cid, string talkText, string saveFilename)
        {
            Semaphore.Wait();

            IsBusy = true;

            try
            {
                // cid未登録で呼び出され時はCidBaseAliasで再生する
                int index = ConvertAvatorIndex(cid);

                AvatorSelect(index);
                ApplyEffectParameters(index);
                ApplyEmotionParameters(index);

                // The file is written from the same truncated text that Play would speak.
                int minlength = (talkText.Length > ScDriverTextMaxLength) ? ScDriverTextMaxLength : talkText.Length;

                CevioTalkProxy.Save(talkText.Substring(0, minlength), saveFilename);
            }
            finally
            {
                IsBusy = false;
                Semaphore.Release();
            }

            // Always 0; callers get no timing from Save.
            return 0;

        }

        public override double Save(int cid, string[] talkTexts, string saveFilename)
        {
            Semaphore.Wait();

            IsBusy = true;

            try
            {
                // cid未登録で呼び出され時はCidBaseAliasで再生する
                int index = ConvertAvatorIndex(cid);

                AvatorSelect(index);
                ApplyEffectParameters(index);
                ApplyEmotionParameters(index);

                // Texts are joined with no separator, and the limit applies to the joined string:
                // three 60-character texts give 180 characters, of which the first 100 are saved,
                // so the second text is cut after 40 and the third is dropped.
                string s = string.Join("", talkTexts);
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
        /// Copies each default value into the matching current entry without taking the Semaphore.
        /// Play and Save re-select the cast and re-apply the stored values before speaking, so the
        /// stored values are what later calls use. Through the alias cid this also resets the
        /// aliased cast.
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

        /// <summary>
        /// Same copy-then-apply pattern as ResetVoiceEmotion, for volume, speed, pitch, alpha and
        /// intonation.
        /// </summary>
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
        /// Only sets the proxy's cast; the effect and emotion values are pushed later by Play or
        /// Save.
        /// </summary>
        public override void SetAvator(int cid)
        {
            // キャラクターを選択する
            int index = ConvertAvatorIndex(cid);
            AvatorSelect(index);
        }

        /// <summary>
        /// avatorIndex is a cid key into AvatorParams, so a key that is not there throws
        /// KeyNotFoundException.
        /// </summary>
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
                // The (uint) conversion truncates the decimal, so a stored 49.9 is sent as 49.
                CevioTalkProxy.SetComponent(x.Key, (uint)x.Value.value);
            }
        }

        private void ApplyEffectParameters(int avatorIndex)
        {
            foreach (var x in AvatorParams[avatorIndex].VoiceEffects)
            {
                // pitch maps to Tone and intonation maps to ToneScale; any key not listed here is
                // ignored.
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

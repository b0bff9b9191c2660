/*
 * Drives an external speech-editor process through an object hosted in a separate AppDomain, and
 * exposes each of the editor's voice casts as a numbered avatar for the shared driver framework.
 * The constructor first looks for the editor's main window. If it finds one, it lists every cast
 * and gives each a cid, taken either from a name table or from a dynamic range. It reads each
 * cast's current effect and component values and stores them as both the defaults and the working
 * values, then adds a virtual avatar at the base cid. Play, PlayAsync and Save each take the same
 * semaphore, select the cast, push the working effects and components to the proxy, and then speak
 * or write a file. Dispose unloads the proxy's AppDomain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO.MemoryMappedFiles;
using System.Threading.Tasks;
using System.Threading;
using System.Reflection;

using ScDriver;

namespace ScDriver.AiVoiceEditor
{
    /// <summary>
    /// ドライバ本体
    /// </summary>
    /// 

    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        private const String DrvName = "AiVoiceAPI.Driver@echoseika.cyvetia.example";
        private const String DrvVersion = "20240421/c";
        private const String DrvProdName = "AIVOICEAPI";
        private const int DrvTextMaxLength = 0; // 0=最大長制限なし

        /// <summary>
        /// Every cid this driver hands out is an offset from this base. The built-in table uses
        /// CidBase+11 to CidBase+111, and the bare base value is kept for the virtual avatar.
        /// </summary>
        private const int CidBase = 60000;
        /// <summary>
        /// The cast loop stops once the next dynamic cid would reach CidBase+9999 (69999). Starting
        /// from 68000, this leaves at most 1999 dynamic cids.
        /// </summary>
        private const int MaxAvators = 9999;
        /// <summary>
        /// Lowest cid for casts not found in the name table, which keeps them above the table's
        /// fixed cids. If the table's largest cid plus one is higher, dynamic cids start there
        /// instead.
        /// </summary>
        private const int SplitLine = 8000;

        /// <summary>
        /// The proxy is created in ProxyDomain, so each property read or call on it crosses the
        /// AppDomain boundary. It stays null when the editor window is not found.
        /// </summary>
        private AiVoiceEditorProxy AiVoiceProxy;
        /// <summary>
        /// Unloaded in Dispose, which also discards the proxy living inside it.
        /// </summary>
        private AppDomain ProxyDomain;

        //メインスレッド外での処理の後先が入れ替わらないようにする
        public SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The built-in table that maps a cast name to a fixed cid. The constructor replaces it
        /// with a non-empty caller list, and this is allowed because readonly fields may be
        /// assigned in a constructor.
        /// </summary>
        private readonly ScSpeakerDefinition[] AiVoiceEditor2Names = new ScSpeakerDefinition[] {
            new ScSpeakerDefinition(0, "琴葉 茜",         CidBase + 11),
            new ScSpeakerDefinition(0, "琴葉 茜（蕾）",     CidBase + 12),
            new ScSpeakerDefinition(0, "Kotonoha Akane (English)",     CidBase + 13),
            new ScSpeakerDefinition(0, "琴葉 葵",         CidBase + 21),
            new ScSpeakerDefinition(0, "琴葉 葵（蕾）",     CidBase + 22),
            new ScSpeakerDefinition(0, "Kotonoha Aoi (English)",     CidBase + 23),
            new ScSpeakerDefinition(0, "伊織 弓鶴",        CidBase + 31),
            new ScSpeakerDefinition(0, "伊織 弓鶴（冥）",    CidBase + 32),
            new ScSpeakerDefinition(0, "結月 ゆかり",       CidBase + 41),
            new ScSpeakerDefinition(0, "結月 ゆかり（雫）",  CidBase + 42),
            new ScSpeakerDefinition(0, "結月 ゆかり（凪）",  CidBase + 43),
            new ScSpeakerDefinition(0, "紲星 あかり",       CidBase + 51),
            new ScSpeakerDefinition(0, "紲星 あかり（蕾）",  CidBase + 52),
            new ScSpeakerDefinition(0, "紲星 あかり（萌）",  CidBase + 53),
            new ScSpeakerDefinition(0, "羽ノ華",           CidBase + 61),
            new ScSpeakerDefinition(0, "羽ノ華（雫）",       CidBase + 62),
            new ScSpeakerDefinition(0, "結城 香",          CidBase + 71),
            new ScSpeakerDefinition(0, "日ノ出 賢",         CidBase + 81),
            new ScSpeakerDefinition(0, "潮崎 かずき",        CidBase + 91),
            new ScSpeakerDefinition(0, "風見 壮一",         CidBase + 101),
            new ScSpeakerDefinition(0, "足立 レイ",         CidBase + 111),
        };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ScDeviceDriver(ScSpeakerDefinition[] list)
        {
            // ドライバ共通プロパティ設定
            this.ScDrvName = DrvName;                   // ドライバ名
            this.ScDrvVersion = DrvVersion;             // ドライババージョン
            this.ScDrvProdName = DrvProdName;           // 製品名
            this.ScDrvTextMaxLength = DrvTextMaxLength; // テキスト最大長さ
            this.ScCidBaseIndex = CidBase;              // ドライバステータスに与えるCidのBaseIndex

            // アバタ情報の格納DICT初期化とステータス設定
            this.AvatorParams = new Dictionary<int, ScDriver.AvatorParam>();

            // 保存アクション(IScBaseDriver)初期化
            ScDrvSaveAction = EnumScDrvSaveAction.ApiUse;

            // ドライバ採用Avator情報の初期化
            if ((list != null) && (list.Length > 0))
            {
                // with fixed cids list ----
                this.AvatorFixList = list;
                // Callers pass offsets, not absolute cids, so each one is shifted here; an entry
                // with FixedCid 11 becomes 60011. The caller's definition objects themselves are
                // changed.
                foreach (var fi in AvatorFixList)
                {
                    fi.FixedCid += this.ScCidBaseIndex;
                }
            }

            // When a fixed list is present, it replaces the built-in table both for looking up
            // names and for computing where dynamic cids start.
            if ((this.AvatorFixList != null) && (this.AvatorFixList.Length > 0))
            {
                // with fixed cids list ----
                this.AiVoiceEditor2Names = this.AvatorFixList;
            }

            // 本体プロセスの存在チェック
            IsAlive = false;

            // Without a matching editor window, no AppDomain or proxy is created, AvatorParams
            // stays empty, and IsAlive ends up false.
            if (GetAiVoiceroidEditorProcess())
            {
                ScSpeakerDefinition fi = null;
                // With the built-in table this is 60111 + 1 = 60112, which the next line raises to
                // 68000.
                int dynamicCid = 1 + this.AiVoiceEditor2Names.Select(v => v.FixedCid).Max();
                if (dynamicCid < CidBase + SplitLine) { dynamicCid = CidBase + SplitLine; }

                try
                {
                    // The proxy type is loaded from this same assembly into the new domain, and
                    // the unwrapped reference is what all later calls go through.
                    this.ProxyDomain = AppDomain.CreateDomain("SeikaCenterAiVoiceEditorPlugin");
                    this.AiVoiceProxy = (AiVoiceEditorProxy)this.ProxyDomain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, typeof(AiVoiceEditorProxy).FullName);

                    var avators = this.AiVoiceProxy.AvailableCasts;
                    // The dictionary only serves as a set of available voice names; its bool
                    // values are never read.
                    var voiceNames = this.AiVoiceProxy.AvailableVoices.ToDictionary(key => key, value => true);

                    // 本体側にアバター情報があれば
                    if (avators.Length > 0)
                    {
                        // 本体側で使っているアバターのみ処理
                        for (int i = 0; i < avators.Length; i++)
                        {
                            // Once the dynamic range is used up, the remaining casts are skipped,
                            // including those listed in the table.
                            if (dynamicCid >= CidBase + MaxAvators) { break; }

                            // ボイスを切り替える
                            this.AiVoiceProxy.Cast = avators[i];

                            // アバター情報の格納
                            AvatorParam av = new AvatorParam();
                            // AvatorIndex is the cast's position in the editor's list.
                            // DisplayIndex stays int.MaxValue unless the table supplies one.
                            av.AvatorIndex = i;
                            av.DisplayIndex = int.MaxValue;
                            av.AvatorName = avators[i];

                            try
                            {
                                // First() throws when the name is not in the table, and the catch
                                // below treats that as the unlisted-cast case. When a name appears
                                // twice in the table, the first entry wins.
                                fi = this.AiVoiceEditor2Names.Where(v => v.AvatorName == av.AvatorName).First();
                                av.FixedCid = fi.FixedCid;
                                av.DisplayIndex = fi.DisplayIndex;

                                // Only casts found in the table can get this flag, and only when
                                // their name is also among the proxy's available voices.
                                if (voiceNames.ContainsKey(av.AvatorName))
                                {
                                    av.IsOutsideCidList = true;
                                }
                            }
                            catch (Exception)
                            {
                                // Unlisted casts get consecutive cids in the order they appear;
                                // with the built-in table the first gets 68000 and the next 68001.
                                av.FixedCid = dynamicCid;
                                ++dynamicCid;
                            }

                            // Add throws when the cid is already taken, for example when two casts
                            // resolve to the same table entry. The outer catch then clears every
                            // avatar collected so far.
                            this.AvatorParams.Add(av.FixedCid, av);

                            // ボイスエフェクト設定
                            av.VoiceEffects_default = new Dictionary<EnumVoiceEffect, EffectValueInfo>()
                            {
                                {
                                    EnumVoiceEffect.volume,
                                    new EffectValueInfo(
                                        Convert.ToDecimal(this.AiVoiceProxy.Volume),
                                        0.0m,
                                        2.0m,
                                        0.01m
                                    )
                                },
                                {
                                    EnumVoiceEffect.speed,
                                    new EffectValueInfo(
                                        Convert.ToDecimal(this.AiVoiceProxy.Speed),
                                        0.10m,
                                        5.0m,
                                        0.01m
                                    )
                                },
                                {
                                    EnumVoiceEffect.pitch,
                                    new EffectValueInfo(
                                        Convert.ToDecimal(this.AiVoiceProxy.Pitch),
                                        0.10m,
                                        5.0m,
                                        0.01m
                                    )
                                },
                                {
                                    EnumVoiceEffect.intonation,
                                    new EffectValueInfo(
                                        Convert.ToDecimal(this.AiVoiceProxy.PitchRange),
                                        0.0m,
                                        5.0m,
                                        0.01m
                                    )
                                },
                                {
                                    EnumVoiceEffect.shortpause,
                                    new EffectValueInfo(
                                        Convert.ToDecimal(this.AiVoiceProxy.MiddlePause),
                                        80.0m,
                                        500.0m,
                                        1.00m
                                    )
                                },
                                {
                                    EnumVoiceEffect.longpause,
                                    new EffectValueInfo(
                                        Convert.ToDecimal(this.AiVoiceProxy.LongPause),
                                        80.0m,
                                        2000.0m,
                                        1.00m
                                    )
                                }
                            };

                            // Built as separate objects from the defaults, so changing a working
                            // value leaves the stored default intact for ResetVoiceEffect to copy
                            // back.
                            av.VoiceEffects = new Dictionary<EnumVoiceEffect, EffectValueInfo>()
                            {
                                {
                                    EnumVoiceEffect.volume,
                                    new EffectValueInfo(
                                        Convert.ToDecimal(this.AiVoiceProxy.Volume),
                                        0.0m,
                                        2.0m,
                                        0.01m
                                    )
                                },
                                {
                                    EnumVoiceEffect.speed,
                                    new EffectValueInfo(
                                        Convert.ToDecimal(this.AiVoiceProxy.Speed),
                                        0.10m,
                                        5.0m,
                                        0.01m
                                    )
                                },
                                {
                                    EnumVoiceEffect.pitch,
                                    new EffectValueInfo(
                                        Convert.ToDecimal(this.AiVoiceProxy.Pitch),
                                        0.10m,
                                        5.0m,
                                        0.01m
                                    )
                                },
                                {
                                    EnumVoiceEffect.intonation,
                                    new EffectValueInfo(
                                        Convert.ToDecimal(this.AiVoiceProxy.PitchRange),
                                        0.0m,
                                        5.0m,
                                        0.01m
                                    )
                                },
                                {
                                    EnumVoiceEffect.shortpause,
                                    new EffectValueInfo(
                                        Convert.ToDecimal(this.AiVoiceProxy.MiddlePause),
                                        80.0m,
                                        500.0m,
                                        1.00m
                                    )
                                },
                                {
                                    EnumVoiceEffect.longpause,
                                    new EffectValueInfo(
                                        Convert.ToDecimal(this.AiVoiceProxy.LongPause),
                                        80.0m,
                                        2000.0m,
                                        1.00m
                                    )
                                }
                            };

                            // Each cast gets its own pair of component dictionaries; these stay
                            // empty when the proxy reports no components.
                            av.VoiceEmotions_default = new Dictionary<String, EffectValueInfo>();
                            av.VoiceEmotions = new Dictionary<String, EffectValueInfo>();

                            // Component names and current values for the cast just selected. Each
                            // one becomes an entry in both the default and the working dictionary,
                            // with a range of 0 to 1 in steps of 0.01.
                            var buf = this.AiVoiceProxy.Components;

                            if (0 < buf.Count)
                            {
                                foreach (var key in buf)
                                {
                                    av.VoiceEmotions_default.Add(key.Key, new EffectValueInfo(Convert.ToDecimal(key.Value), 0.00m, 1.00m, 0.01m));
                                    av.VoiceEmotions.Add(key.Key, new EffectValueInfo(Convert.ToDecimal(key.Value), 0.00m, 1.00m, 0.01m));
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while creating the proxy or reading casts discards every avatar,
                    // so IsAlive becomes false rather than leaving a partial list.
                    this.AvatorParams.Clear();
                }
            }
            else
            {
                this.AvatorParams.Clear();
            }

            // 本体プロセスの動作チェック
            IsAlive = (this.AvatorParams.Count > 0);

            // The virtual avatar is added only when at least one real cast was loaded and the base
            // cid is still free.
            if (IsAlive && !this.AvatorParams.ContainsKey(CidBase))
            {
                // 文字数制限を越えた時の分割再生に使用するバーチャルアバター設定
                AvatorParam va = new AvatorParam();
                // Copies from the first entry the dictionary enumerates.
                int vaKey = this.AvatorParams.First().Value.FixedCid;
                // The virtual avatar takes the bare CidBase, which no fixed or generated cid uses
                // unless a table entry has offset 0; that entry's cast then stays there instead.
                va.FixedCid = CidBase;
                // Set to one past the last cast's index, so it does not clash with any real cast
                // position.
                va.AvatorIndex = this.AvatorParams.Count;
                va.DisplayIndex = 0;
                va.AvatorName = this.AvatorParams[vaKey].AvatorName;    // A.I.VOICE Editorの利用アバター？
                va.IsAliasCode = true;
                // These assignments share the same dictionary objects as the source avatar, so an
                // effect or component change made through either cid affects both.
                va.VoiceEffects = this.AvatorParams[vaKey].VoiceEffects;
                va.VoiceEmotions = this.AvatorParams[vaKey].VoiceEmotions;
                va.VoiceEffects_default = this.AvatorParams[vaKey].VoiceEffects_default;
                va.VoiceEmotions_default = this.AvatorParams[vaKey].VoiceEmotions_default;
                this.AvatorParams.Add(va.FixedCid, va);
            }
        }

        /// <summary>
        /// Scans the running processes up to three times, sleeping 500 ms between scans but not
        /// after the last, so it waits at most about one second. It returns true as soon as any
        /// process with a main window has a title that starts with the editor's header.
        /// </summary>
        private bool GetAiVoiceroidEditorProcess()
        {
            string consoleTitleHeader = "A.I.VOICE Editor - ";
            int tryCount = 3;
            int waitMillisec = 500;
            bool ret = false;

            //プロセスの走査を数回だけ繰り返す（ポート開放待ちのため．待ち時間は伸ばしてもいいかもしれない．）
            for (int i = 0; i < tryCount; i++)
            {
                // Each process object is disposed after it is inspected; the break inside the
                // using block disposes the matching one as it leaves.
                foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcesses())
                using (process)
                {
                    //メインウィンドウの無いプロセスは無視（フィルタ）
                    if (process.MainWindowHandle != IntPtr.Zero)
                    {
                        //ウィンドウタイトルがA.I.VOICE Editorで始まるプロセスを検出したら
                        if (process.MainWindowTitle.StartsWith(consoleTitleHeader))
                        {
                            ret = true;
                            break;
                        }
                    }
                }

                // The inner break leaves only the foreach loop, so the retry loop also needs this
                // check to stop.
                if (ret)
                    break;
                if (i < tryCount - 1)
                    System.Threading.Thread.Sleep(waitMillisec);
            }

            return ret;
        }

        #region IDisposable メンバ

        /// <summary>
        /// Guarded by Disposed, so a second call does nothing. The avatar list is cleared and the
        /// AppDomain unloaded only when disposing is true.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (Disposed) { return; }

            if (disposing)
            {
                this.AvatorParams.Clear();
                if (this.ProxyDomain != null) { AppDomain.Unload(this.ProxyDomain); }
            }
            Disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// 再生
        /// </summary>
        /// <param name="cid">アバターID</param>
        /// <param name="talkText">再生するテキスト</param>
        /// <returns>処理に要したミリ秒数</returns>
        public override double Play(int cid, string talkText)
        {
            //メインスレッド外での処理の後先が入れ替わらないようにする
            Semaphore.Wait();
            // IsBusy is true only while the semaphore is held.
            IsBusy = true;

            Stopwatch sw = new Stopwatch();

            try
            {
                // Turns the cid into the key that the helper methods below use to index
                // AvatorParams.
                int avatorInd = ConvertAvatorIndex(cid);

                // The cast is selected first so that the effect and component values pushed next
                // are applied to that cast.
                AvatorSelect(avatorInd);
                ApplyEffectParameters(avatorInd);
                ApplyEmotionParameters(avatorInd);

                // Timing starts after all parameters are pushed, so the returned milliseconds
                // cover only Speak. The finally block still stops the timer and releases the
                // semaphore when Speak throws, and the exception then reaches the caller.
                sw.Start();

                this.AiVoiceProxy.Speak(talkText);
            }
            finally
            {
                sw.Stop();

                IsBusy = false;
                Semaphore.Release(); //排他ブロック解除
            }

            return sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// 再生（複数）
        /// </summary>
        /// <param name="cid">アバターID</param>
        /// <param name="talkTexts">再生するテキストのリスト</param>
        /// <returns>処理に要したミリ秒数</returns>
        // 文字列結合して処理
        public override double Play(int cid, string[] talkTexts)
        {
            // The texts are joined with no separator, so ["ab", "cd"] becomes "abcd"; a null array
            // makes string.Join throw.
            string concatText = string.Join("", talkTexts);
            return Play(cid, concatText);
        }

        /// <summary>
        /// 再生(非同期)
        /// </summary>
        /// <param name="cid">アバターID</param>
        /// <param name="talkText">再生するテキスト</param>
        public override void PlayAsync(int cid, string talkText)
        {
            // Returns at once. The background task waits on the same semaphore as Play and Save,
            // so it cannot switch casts or settings while one of them is running.
            Task.Run(() =>
            {
            //メインスレッド外での処理の後先が入れ替わらないようにする
            Semaphore.Wait();
                IsBusy = true;

                try
                {
                    int avatorInd = ConvertAvatorIndex(cid);

                    AvatorSelect(avatorInd);
                    ApplyEffectParameters(avatorInd);
                    ApplyEmotionParameters(avatorInd);

                    // Any exception raised here, from the cid lookup through Speak, is caught by
                    // the empty catch below, so the caller gets no error from a background
                    // failure.
                    this.AiVoiceProxy.Speak(talkText);
                }
                catch (Exception)
                {
                }
                finally
                {
                    IsBusy = false;
                    Semaphore.Release(); //排他ブロック解除
                }
            });
        }

        /// <summary>
        /// 再生(非同期)
        /// </summary>
        /// <param name="cid">アバターID</param>
        /// <param name="talkTexts">再生するテキストのリスト</param>
        // 文字列結合して処理
        public override void PlayAsync(int cid, string[] talkTexts)
        {
            // Joined without a separator, as in the other array overloads, then spoken as a single
            // background request.
            string concatText = string.Join("", talkTexts);
            PlayAsync(cid, concatText);
        }

        /// <summary>
        /// 音声ファイルを生成する
        /// </summary>
        /// <param name="cid">アバターID</param>
        /// <param name="talkText">再生するテキスト</param>
        /// <param name="saveFilename">ファイル名（フルパス）</param>
        /// <returns>常に0</returns>
        public override double Save(int cid, string talkText, string saveFilename)
        {
            // Save takes the same semaphore as Play, so it cannot change the cast or settings while
            // a background PlayAsync is speaking.
            Semaphore.Wait();
            IsBusy = true;

            try
            {
                int avatorInd = ConvertAvatorIndex(cid);

                AvatorSelect(avatorInd);
                ApplyEffectParameters(avatorInd);
                ApplyEmotionParameters(avatorInd);

                // Writes the synthesized audio for the whole text to the given path, using the
                // cast and settings pushed just above.
                this.AiVoiceProxy.Save(talkText, saveFilename);
            }
            finally
            {
                IsBusy = false;
                Semaphore.Release(); //排他ブロック解除
            }

            // The result is always zero; a failed save throws to the caller.
            return 0.0d;
        }

        /// <summary>
        /// 音声ファイルを生成する(複数)
        /// </summary>
        /// <param name="cid">アバターID</param>
        /// <param name="talkTexts">再生するテキストのリスト</param>
        /// <param name="saveFilename">ファイル名（フルパス）</param>
        /// <returns>常に0</returns>
        /// 
        // 文字列結合して処理
        public override double Save(int cid, string[] talkTexts, string saveFilename)
        {
            // The joined text is saved as one file; the single-string overload's semaphore covers
            // the whole operation.
            string concatText = string.Join("", talkTexts);
            return Save(cid, concatText, saveFilename);
        }

        /// <summary>
        /// 感情プリセットパラメータを元に戻す
        /// </summary>
        /// <param name="cid">アバターID</param>
        public override void ResetVoiceEmotion(int cid)
        {
            // Copies each default value over the working entry with the same key, then pushes the
            // results to the proxy. The proxy applies them to whichever cast it has selected at
            // that moment, because no cast is selected here; the next Play or Save reselects the
            // cast and reapplies anyway.
            int avatorInd = ConvertAvatorIndex(cid);
            foreach (var key in AvatorParams[avatorInd].VoiceEmotions_default)
            {
                AvatorParams[avatorInd].VoiceEmotions[key.Key].value = key.Value.value;
            }
            ApplyEmotionParameters(avatorInd);
        }

        /// <summary>
        /// ボイスエフェクトのパラメータを元に戻す
        /// </summary>
        /// <param name="cid">アバターID</param>
        public override void ResetVoiceEffect(int cid)
        {
            // Works like ResetVoiceEmotion, but on the six effect values.
            int avatorInd = ConvertAvatorIndex(cid);
            foreach (var key in AvatorParams[avatorInd].VoiceEffects_default)
            {
                AvatorParams[avatorInd].VoiceEffects[key.Key].value = key.Value.value;
            }
            ApplyEffectParameters(avatorInd);
        }

        /// <summary>
        /// アバター選択
        /// </summary>
        /// <param name="cid">アバターID</param>
        public override void SetAvator(int cid)
        {
            // Only switches the cast. Effect and component values are pushed at the next Play,
            // PlayAsync or Save.
            int avatorInd = ConvertAvatorIndex(cid);

            AvatorSelect(avatorInd);
        }

        private void AvatorSelect(int avatorIndex)
        {
            // The avatar name doubles as the cast name. The virtual avatar carries a real cast's
            // name, so selecting it selects that cast.
            this.AiVoiceProxy.Cast = AvatorParams[avatorIndex].AvatorName;
        }

        private void ApplyEmotionParameters(int avatorIndex)
        {
            foreach (var key in AvatorParams[avatorIndex].VoiceEmotions)
            {
                // Each component is set by name, with its decimal value converted to double.
                this.AiVoiceProxy.SetComponent(key.Key, (double)key.Value.value);
            }
        }

        /// <summary>
        /// Maps each effect kind to its proxy property. Kinds without a case are ignored.
        /// </summary>
        private void ApplyEffectParameters(int avatorIndex)
        {
            foreach (var key in AvatorParams[avatorIndex].VoiceEffects)
            {
                switch (key.Key)
                {
                    case EnumVoiceEffect.volume:
                        this.AiVoiceProxy.Volume = (double)key.Value.value;
                        break;
                    case EnumVoiceEffect.speed:
                        this.AiVoiceProxy.Speed = (double)key.Value.value;
                        break;
                    case EnumVoiceEffect.pitch:
                        this.AiVoiceProxy.Pitch = (double)key.Value.value;
                        break;
                    case EnumVoiceEffect.intonation:
                        this.AiVoiceProxy.PitchRange = (double)key.Value.value;
                        break;
                    case EnumVoiceEffect.shortpause:
                        // The decimal-to-uint conversion truncates toward zero, so a pause of
                        // 150.7 is sent as 150.
                        this.AiVoiceProxy.MiddlePause = (uint)key.Value.value;
                        break;
                    case EnumVoiceEffect.longpause:
                        this.AiVoiceProxy.LongPause = (uint)key.Value.value;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}

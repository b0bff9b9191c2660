/*
 * Wraps a COEIROINK engine, reached at a URI through ApiProxy, as a speech driver that maps
 * numbered cids to engine voices. Construction asks the engine for its voices and gives each one a
 * cid at or above CidBase, taken either from a name table or from a spill range. It stores each
 * voice's live effect values and their defaults in AvatorParams, then adds an alias entry at
 * CidBase. Play, PlayAsync and Save resolve a cid to a table key, build VoiceVoxParams from that
 * voice's live effects, and pass them with the text to the proxy. Only the playback calls take the
 * shared semaphore and set IsBusy; Save does neither.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScDriver.VvoxBase;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Resources;
using System.Net.Http;
using System.Runtime.Remoting;

namespace ScDriver.CoeiroInk
{
    /// <summary>
    /// SOLIDOriginalのAPI互換のための継承クラス定義です<br/>
    /// COEIROINKのスレッド対応版クラス定義でもあります
    /// </summary>
    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        /*************************************/
        /*** utilities static vvox control ***/
        /*************************************/
        private const string DrvName = "COEIROINK.Driver@echoseika.cyvetia.jp";
        private const string DrvVersion = "20241201/c";

        private const string DrvProdName = "COEIROINK";
        /// <summary>
        /// Zero is written into ScDrvTextMaxLength at construction, so the driver reports no text
        /// length limit.
        /// </summary>
        private const int DrvTextMaxLength = 0; /* 0==no_limit */

        /// <summary>
        /// Every cid this driver hands out is CidBase plus an offset: the built-in table uses
        /// 40001..40028, and CidBase itself holds the alias voice.
        /// </summary>
        private const int CidBase = 40000;
        /// <summary>
        /// The discovery loop stops once the next free cid reaches CidBase + MaxAvators, which is
        /// 49999, so the highest spill cid is 49998.
        /// </summary>
        private const int MaxAvators = 9999;
        /// <summary>
        /// Voices the engine reports that are missing from the name table get cids counting up from
        /// CidBase + SplitLine (48000). For example, two unlisted voices get 48000 and 48001.
        /// </summary>
        private const int SplitLine = 8000;

        /// <summary>
        /// Created once per driver and shared by every Play, PlayAsync and Save call. Playback
        /// writes PlayDeviceName into it before each Speak.
        /// </summary>
        private ApiProxy CoeiroInkTalkProxy = null;
        /// <summary>
        /// Holds one slot, so only one Play or PlayAsync body talks to the proxy at a time. It is
        /// public, so outside code can also wait on the same slot.
        /// </summary>
        public SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Starts empty. It is only changed by SetPlayDev and only read by the playback methods.
        /// </summary>
        private string PlayDeviceName = "";

        /// <summary>
        /// Built-in table that matches engine voice names to fixed cids. Matching uses exact string
        /// equality on AvatorName, so a renamed engine voice falls into the spill range instead.
        /// Every entry has DisplayIndex 0.
        /// </summary>
        ScSpeakerDefinition[] CoeiroInk2Names = {
            new ScSpeakerDefinition(0, "つくよみちゃん（れいせい）", (CidBase + 1)),
                new ScSpeakerDefinition(0, "つくよみちゃん（おしとやか）", (CidBase + 2)),
                new ScSpeakerDefinition(0, "つくよみちゃん（げんき）", (CidBase + 3)),
                new ScSpeakerDefinition(0, "MANA（のーまる）", (CidBase + 5)),
                new ScSpeakerDefinition(0, "MANA（いっしょうけんめい）", (CidBase + 6)),
                new ScSpeakerDefinition(0, "MANA（ごきげん）", (CidBase + 7)),
                new ScSpeakerDefinition(0, "MANA+（ふくれっつら）", (CidBase + 8)),
                new ScSpeakerDefinition(0, "おふとんP（のーまる）", (CidBase + 9)),
                new ScSpeakerDefinition(0, "おふとんP（ナレーション）", (CidBase + 10)),
                new ScSpeakerDefinition(0, "おふとんP（かなしみ）", (CidBase + 11)),
                new ScSpeakerDefinition(0, "おふとんP（あせり）", (CidBase + 12)),
                new ScSpeakerDefinition(0, "ディアちゃん（のーまる）", (CidBase + 13)),
                new ScSpeakerDefinition(0, "アルマちゃん（のーまる）", (CidBase + 17)),
                new ScSpeakerDefinition(0, "KANA（えんげき）", (CidBase + 21)),
                new ScSpeakerDefinition(0, "KANA（のーまる）", (CidBase + 22)),
                new ScSpeakerDefinition(0, "おふとんP（よろこび）", (CidBase + 27)),
                new ScSpeakerDefinition(0, "おふとんP（ささやき）", (CidBase + 28)),
        };

        /// <summary>　
        /// COEIROINKドライバ
        /// </summary>
        public ScDeviceDriver(ScSpeakerDefinition[] list)
        {
            // Uses the local loopback endpoint on port 50031 when no URI is given.
            BaseScDeviceDriver(list, "http://127.0.0.1:50031");
        }

        public ScDeviceDriver(ScSpeakerDefinition[] list, String uriStr)
        {
            // Same setup as the other constructor, but against a caller-chosen engine URI.
            BaseScDeviceDriver(list, uriStr);
        }

        /// <summary>
        /// Builds the voice table. A failure at any point while talking to the engine, casting its
        /// parameters or adding entries ends in an empty table with IsAlive false, not an
        /// exception.
        /// </summary>
        private void BaseScDeviceDriver(ScSpeakerDefinition[] list,String uriStr)
        {
            ScDrvName = DrvName;
            ScDrvVersion = DrvVersion;
            ScDrvProdName = DrvProdName;
            ScDrvTextMaxLength = DrvTextMaxLength;
            ScCidBaseIndex = CidBase;
            AvatorParams = new Dictionary<int, AvatorParam>();
            ScDrvSaveAction = EnumScDrvSaveAction.ApiUse;

            if ((list != null) && (list.Length > 0))
            {
                // The caller's offsets are shifted by CidBase on the caller's own objects. Passing
                // the same array to a second driver therefore shifts it again, for example 1
                // becomes 40001 and then 80001.
                this.AvatorFixList = list;
                foreach (var item in this.AvatorFixList)
                {
                    item.FixedCid += ScCidBaseIndex;
                }
            }

            if ((this.AvatorFixList != null) && (this.AvatorFixList.Length > 0))
            {
                // When a caller table is in use it fully replaces the built-in names. Only voices
                // named in it get fixed cids; every other voice goes to the spill range.
                CoeiroInk2Names = this.AvatorFixList;
            }


            IsAlive = false;
            CoeiroInkTalkProxy = new ApiProxy(EnumScDriver.ScDrvCoeiroInk, uriStr);
            try
            {
                ScSpeakerDefinition tmp = null;
                // Spill cids start just past the highest fixed cid, but never below 48000. With
                // the built-in table the maximum is 40028, giving 40029, which is raised to 48000.
                // A caller table reaching 48500 would start spilling at 48501. Max cannot see an
                // empty sequence here, because the table is only replaced by a non-empty one.
                int nextIndex = 1 + CoeiroInk2Names.Select(v => v.FixedCid).Max();
                if (nextIndex < (CidBase + SplitLine))
                {
                    nextIndex = (CidBase + SplitLine); /* リスト外の話者は固定の開始位置から割り当て */
                }
                if (CoeiroInkTalkProxy.CheckConnectivity())
                {
                    // Each entry's Key is the engine's speaker key, stored as AvatorIndex and
                    // later passed to Speak and Save. Each entry's Value is the display name used
                    // for matching.
                    var infos = CoeiroInkTalkProxy.AvailableCasts();
                    if (infos.Count > 0)
                    {
                        foreach (var info in infos)
                        {
                            // Checked before every voice, including ones that would match a listed
                            // name. Once the spill counter hits 49999, all remaining engine voices
                            // are dropped.
                            if (nextIndex >= (CidBase + MaxAvators))
                            {
                                break; /* 登録限界 */
                            }

                            var avator = new ScDriver.VvoxBase.AvatorParam();

                            avator.AvatorIndex = info.Key;
                            // Unlisted voices keep int.MaxValue; a matched voice takes the table
                            // entry's DisplayIndex instead.
                            avator.DisplayIndex = int.MaxValue;
                            avator.AvatorName = info.Value;
                            try
                            {
                                // First throws when no name matches, and the catch turns that into
                                // a spill-range cid. When the table holds the same name twice, the
                                // earlier entry wins.
                                tmp = CoeiroInk2Names.Where(v => v.AvatorName == avator.AvatorName).First();

                                avator.FixedCid = tmp.FixedCid;
                                avator.DisplayIndex = tmp.DisplayIndex; /* Info情報優先 */
                            }
                            catch (Exception)
                            {
                                avator.FixedCid = nextIndex;
                                // The IsOutsideCidList flag marks this cid as one assigned by
                                // position rather than taken from the name table.
                                avator.IsOutsideCidList = true;
                                nextIndex += 1;
                            }
                            // Keys are cids. If two engine voices resolve to the same listed cid,
                            // Add throws, the outer catch clears everything, and the driver comes
                            // up with no voices.
                            AvatorParams.Add(avator.FixedCid, avator);

                            // The as cast gives null if the proxy returns another parameter type.
                            // The next statement then throws, and the outer catch empties the
                            // table.
                            var param = CoeiroInkTalkProxy.GetAvatorParams(info.Key) as ScDriver.VvoxBase.VoiceVoxParams;
                            // Defaults and live values are separate EffectValueInfo objects built
                            // from the same engine values. Edits go to VoiceEffects only, and
                            // ResetVoiceEffect copies these values back. The numbers after each
                            // value are repeated in both dictionaries, so a change to one set must
                            // be made to the other as well.
                            avator.VoiceEffects_default = new Dictionary<EnumVoiceEffect, EffectValueInfo>()
                            {
                                {EnumVoiceEffect.volume	,new EffectValueInfo((decimal)param.volumeScale, 0.00M, 2.00M, 0.01M)	},
                                {EnumVoiceEffect.speed		,new EffectValueInfo((decimal)param.speedScale, 0.50M, 2.00M, 0.01M)	},
                                {EnumVoiceEffect.pitch		,new EffectValueInfo((decimal)param.pitchScale, -0.15M, 0.15M, 0.01M)	},
                                {EnumVoiceEffect.intonation,new EffectValueInfo((decimal)param.intonationScale, 0.00M, 2.00M, 0.01M) },
                                {EnumVoiceEffect.prephoneme	,new EffectValueInfo((decimal)param.prePhonemeLength, 0.00M, 1.50M, 0.01M)	},
                                {EnumVoiceEffect.postphoneme	,new EffectValueInfo((decimal)param.postPhonemeLength, 0.00M, 1.50M, 0.01M)	},
                            };
                            avator.VoiceEffects = new Dictionary<EnumVoiceEffect, EffectValueInfo>()
                            {
                                {EnumVoiceEffect.volume	,new EffectValueInfo((decimal)param.volumeScale, 0.00M, 2.00M, 0.01M)	},
                                {EnumVoiceEffect.speed		,new EffectValueInfo((decimal)param.speedScale, 0.50M, 2.00M, 0.01M)	},
                                {EnumVoiceEffect.pitch		,new EffectValueInfo((decimal)param.pitchScale, -0.15M, 0.15M, 0.01M)	},
                                {EnumVoiceEffect.intonation,new EffectValueInfo((decimal)param.intonationScale, 0.00M, 2.00M, 0.01M) },
                                {EnumVoiceEffect.prephoneme	,new EffectValueInfo((decimal)param.prePhonemeLength, 0.00M, 1.50M, 0.01M)	},
                                {EnumVoiceEffect.postphoneme	,new EffectValueInfo((decimal)param.postPhonemeLength, 0.00M, 1.50M, 0.01M)	},
                            };

                            // Emotion dictionaries start empty for every voice, so
                            // ResetVoiceEmotion has nothing to copy for them.
                            avator.VoiceEmotions_default = new Dictionary<string, EffectValueInfo>();
                            avator.VoiceEmotions = new Dictionary<string, EffectValueInfo>();
                        }
                    }
                }
                else
                {
                    // An unreachable engine leaves the table empty, so IsAlive below is false and
                    // no alias is added.
                    AvatorParams.Clear();
                }
            }
            catch(Exception)
            {
                AvatorParams.Clear();
            }
            // The driver counts as alive only when at least one voice made it into the table.
            IsAlive = (AvatorParams.Count > 0);
            // When a caller's entry at offset 0 already holds CidBase, that voice stays there and
            // no alias is added.
            if (IsAlive && !AvatorParams.ContainsKey(CidBase))
            {
                /*  CoeiroInkAIボイス追加   */
                ScDriver.VvoxBase.AvatorParam avator = new ScDriver.VvoxBase.AvatorParam();
                // The source is whichever entry the dictionary enumerates first. Its key equals
                // its FixedCid, so the indexer below finds the same entry.
                var baseIndex = AvatorParams.First().Value.FixedCid;

                avator.FixedCid = CidBase; /* 000番を付加 */
                avator.DisplayIndex = 0;
                // The alias speaks with the same engine key as its source, so both cids produce
                // the same voice.
                avator.AvatorIndex = AvatorParams[baseIndex].AvatorIndex;
                avator.AvatorName = AvatorParams[baseIndex].AvatorName;
                avator.IsAliasCode = true;
                // These assignments share the dictionaries themselves, not copies. An effect
                // changed or reset through CidBase also changes the source voice, and the other
                // way round.
                avator.VoiceEffects = AvatorParams[baseIndex].VoiceEffects;
                avator.VoiceEmotions = AvatorParams[baseIndex].VoiceEmotions;
                avator.VoiceEffects_default = AvatorParams[baseIndex].VoiceEffects_default;
                avator.VoiceEmotions_default = AvatorParams[baseIndex].VoiceEmotions_default;
                AvatorParams.Add(avator.FixedCid, avator);
            }
        }

        /// <summary>
        /// Runs its body once, guarded by Disposed. When disposing is true it only empties the
        /// voice table, after which cid lookups find no entry.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (Disposed != true)
            {
                if (disposing)
                {
                    AvatorParams.Clear();
                }
                Disposed = true;
            }
        }

        public void Dispose()
        {
            // Forwards to the overload with disposing set to true, so the voice table is cleared.
            Dispose(true);
        }



        /// <summary>　
        /// 同期型のAPI定義<br/>
        /// talkText の内容を発話して、処理時間のミリ秒数を返します
        /// </summary>
        public override double Play(int cid, String talkText)
        {
            // Playback through this driver is serialized by the one-slot semaphore. It is taken
            // after the cid check, so an unknown cid throws without holding it, and the finally
            // releases it on every other path.
            var sw = new Stopwatch();
            // The converted index is the AvatorParams key. AvatorSelect maps it to the engine
            // speaker key, or to 0 when the key is absent.
            int index = ConvertAvatorIndex(cid);
            int id = AvatorSelect(index);
            AvatorSelect(index);
            ApplyEffectParameters(index);
            ApplyEmotionParameters(index);
            Semaphore.Wait();
            IsBusy = true;
            // Timing starts after the semaphore is acquired. Time spent waiting behind another
            // playback is therefore left out of the returned milliseconds.
            sw.Start();
            try
            {
                // Values come from the voice's live VoiceEffects, so edits to them take effect on
                // the next call. Each decimal is converted to double for the engine request.
                var param = new ScDriver.VvoxBase.VoiceVoxParams()
                {
                    intonationScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.intonation].value),
                    pitchScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.pitch].value),
                    speedScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.speed].value),
                    volumeScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.volume].value),
                    prePhonemeLength = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                    postPhonemeLength = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                };
                // The proxy is shared, so the device name is written under the semaphore just
                // before speaking. Another playback cannot change it between these two calls.
                CoeiroInkTalkProxy.PlayDeviceName = PlayDeviceName;
                // A failure is written to the debug output and handed on to the caller.
                CoeiroInkTalkProxy.Speak(id, param, talkText);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                throw;
            }
            finally
            {
                sw.Stop();
                IsBusy = false;
                Semaphore.Release();
            }
            // The elapsed time covers only the proxy call, converted from whole milliseconds to
            // double.
            return (sw.ElapsedMilliseconds);
        }
        /// <summary>
        /// Same flow as the single-text Play: the semaphore is taken after the cid is resolved, and
        /// released in the finally.
        /// </summary>
        public override double Play(int cid, String[] talkTexts)
        {
            var sw = new Stopwatch();
            int index = ConvertAvatorIndex(cid);
            int id = AvatorSelect(index);
            ApplyEffectParameters(index);
            ApplyEmotionParameters(index);
            Semaphore.Wait();
            IsBusy = true;
            sw.Start();
            try
            {

                var param = new ScDriver.VvoxBase.VoiceVoxParams()
                {
                    intonationScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.intonation].value),
                    pitchScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.pitch].value),
                    speedScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.speed].value),
                    volumeScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.volume].value),
                    prePhonemeLength = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                    postPhonemeLength = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                };
                // Pieces are joined with no separator, so ["あ", "い"] is spoken as "あい". An empty
                // array gives an empty string. A null array throws here, after the semaphore is
                // held; the finally still releases it.
                var talkText = string.Join("", talkTexts);
                CoeiroInkTalkProxy.PlayDeviceName = PlayDeviceName;
                CoeiroInkTalkProxy.Speak(id, param, talkText);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                throw;
            }
            finally
            {
                sw.Stop();
                IsBusy = false;
                Semaphore.Release();
            }
            return (sw.ElapsedMilliseconds);
        }


        /// <summary>　
        /// 非同期型のAPI定義<br/>
        /// 発声は非同期、ただし処理時間は無し<br/>
        /// talkText の内容を発話開始（予約開始）する<br/>
        /// </summary>
        public override void PlayAsync(int cid, String talkText)
        {
            // Returns at once without a Task. The caller cannot wait on the result or see errors,
            // and playback order between several calls depends on which task wins the semaphore.
            Task.Run(() =>
            {
                // If resolving the cid throws, it does so inside the task before the semaphore is
                // taken. The task ends and nothing is held.
                int index = ConvertAvatorIndex(cid);
                int id = AvatorSelect(index);
                ApplyEffectParameters(index);
                ApplyEmotionParameters(index);
                Semaphore.Wait();
                IsBusy = true;
                try
                {
                    var param = new ScDriver.VvoxBase.VoiceVoxParams()
                    {
                        intonationScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.intonation].value),
                        pitchScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.pitch].value),
                        speedScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.speed].value),
                        volumeScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.volume].value),
                        prePhonemeLength = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                        postPhonemeLength = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                    };
                    CoeiroInkTalkProxy.PlayDeviceName = PlayDeviceName;
                    CoeiroInkTalkProxy.Speak(id, param, talkText);
                }
                catch (Exception ex)
                {
                    // Errors are only written to debug output and not rethrown. Execution
                    // continues to the two lines below, so the flag is reset and the slot
                    // released.
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
                IsBusy = false;
                Semaphore.Release();
            });
        }

        public override void PlayAsync(int cid, String[] talkTexts)
        {
            // Fire-and-forget form of the multi-text call, with the same locking and error
            // handling as the single-text PlayAsync.
            Task.Run(() =>
            {
                int index = ConvertAvatorIndex(cid);
                int id = AvatorSelect(index);
                ApplyEffectParameters(index);
                ApplyEmotionParameters(index);
                Semaphore.Wait();
                IsBusy = true;
                try
                {
                    var param = new ScDriver.VvoxBase.VoiceVoxParams()
                    {
                        intonationScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.intonation].value),
                        pitchScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.pitch].value),
                        speedScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.speed].value),
                        volumeScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.volume].value),
                        prePhonemeLength = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                        postPhonemeLength = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                    };
                    // Joined with no separator, as in the synchronous multi-text Play.
                    var talkText = string.Join("", talkTexts);
                    CoeiroInkTalkProxy.PlayDeviceName = PlayDeviceName;
                    CoeiroInkTalkProxy.Speak(id, param, talkText);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
                IsBusy = false;
                Semaphore.Release();
            });
        }


        /// <summary>　
        /// 同期型のAPI定義<br/>
        /// talkText の内容を saveFilename に保存します
        /// </summary>
        public override double Save(int cid, String talkText, String saveFilename)
        {
            // Save takes neither the semaphore nor IsBusy, so it can run alongside a playback on
            // the same proxy.
            int index = ConvertAvatorIndex(cid);
            int id = AvatorSelect(index);
            ApplyEffectParameters(index);
            ApplyEmotionParameters(index);
            try
            {
                var param = new ScDriver.VvoxBase.VoiceVoxParams()
                {
                    intonationScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.intonation].value),
                    pitchScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.pitch].value),
                    speedScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.speed].value),
                    volumeScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.volume].value),
                    prePhonemeLength = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                    postPhonemeLength = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                };
                // PlayDeviceName is not passed here; the output goes only to saveFilename.
                CoeiroInkTalkProxy.Save(id, param, talkText, saveFilename);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                throw;
            }
            // Returns 0 once the file is written; a failure is handed on to the caller.
            return (0.0);
        }
        /// <summary>
        /// Multi-text form of Save, with the same flow and no locking.
        /// </summary>
        public override double Save(int cid, String[] talkTexts, String saveFilename)
        {
            int index = ConvertAvatorIndex(cid);
            int id = AvatorSelect(index);
            ApplyEffectParameters(index);
            ApplyEmotionParameters(index);

            try
            {
                var param = new ScDriver.VvoxBase.VoiceVoxParams()
                {
                    intonationScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.intonation].value),
                    pitchScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.pitch].value),
                    speedScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.speed].value),
                    volumeScale = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.volume].value),
                    prePhonemeLength = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                    postPhonemeLength = Convert.ToDouble(AvatorParams[index].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                };
                // The text pieces are concatenated without a separator before being saved as one
                // file.
                var talkText = string.Join("", talkTexts);
                CoeiroInkTalkProxy.Save(id, param, talkText, saveFilename);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                throw;
            }
            // Always 0.0, since no timing is taken for saves.
            return (0.0);
        }

        /// <summary>
        /// Copies each default emotion value into the live entry under the same key. The live
        /// dictionary must hold every default key, or the indexer throws.
        /// </summary>
        public override void ResetVoiceEmotion(int cid)
        {
            int index = ConvertAvatorIndex(cid);
            foreach (var emt in AvatorParams[index].VoiceEmotions_default)
            {
                AvatorParams[index].VoiceEmotions[emt.Key].value = emt.Value.value;
            }
            ApplyEmotionParameters(index);
        }

        /// <summary>
        /// Restores every live effect value from its default by key. For the CidBase alias, which
        /// shares dictionaries with its source voice, this resets both cids at once.
        /// </summary>
        public override void ResetVoiceEffect(int cid)
        {
            int index = ConvertAvatorIndex(cid);
            foreach (var eff in AvatorParams[index].VoiceEffects_default)
            {
                AvatorParams[index].VoiceEffects[eff.Key].value = eff.Value.value;
            }
            ApplyEffectParameters(index);
        }

        public override void SetAvator(int cid)
        {
            // AvatorSelect only reads AvatorParams, so its result is dropped here. Each Play or
            // Save resolves the cid again on its own.
            int index = ConvertAvatorIndex(cid);
            AvatorSelect(index);
        }

        /// <summary>
        /// The argument is a table key (a cid), not an engine key. A missing key yields 0 rather
        /// than an exception.
        /// </summary>
        private int AvatorSelect(int avatorIndex)
        {
            if (AvatorParams.ContainsKey(avatorIndex))
            {
                return (AvatorParams[avatorIndex].AvatorIndex);
            }
            return (0);
        }

        private void ApplyEmotionParameters(int avatorIndex)
        {
        }

        private void ApplyEffectParameters(int avatorIndex)
        {
        }

        /// <summary>
        /// The cid is ignored, so one device name applies to every voice of this driver. It is
        /// copied to the proxy at the next Play or PlayAsync.
        /// </summary>
        public override void SetPlayDev(int cid, string devName)
        {
            PlayDeviceName = devName;
        }
    }
}

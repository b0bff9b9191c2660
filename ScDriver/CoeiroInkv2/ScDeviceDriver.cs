/*
 * Drives a local speech engine through an HTTP API proxy. The constructor asks the engine for its
 * voices, gives each one a fixed cid, and stores per-voice effect settings in AvatorParams, which
 * every later call reads. Voices whose names match the definition table keep that table's cid.
 * Unmatched voices get cids from at least 98000 upward, and an alias entry at CidBase copies the
 * first voice. Play and Save map a cid to a dictionary key and then to the engine's voice index,
 * build parameters from the current effect values, and pass text to the proxy. Playback calls
 * share one semaphore and the IsBusy flag, while Save runs without them.
 */
using ScDriver.VvoxBase;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

// COEIROINKv2 ドライバーである ScBaseDriver と IScBaseDriver を継承
namespace ScDriver.CoeiroInkv2
{
    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        //*************************************************************************************************************************
        // 共通クラス /////////////////////////////////////////////////////////////////////////////
        //
        // 各種パラメータ
        // Add 2025/11/12

        /// <summary>ドライバ名</summary>
        private const string DrvName = "COEIROINKv2.Driver@voicedrivers.example";

        /// <summary>ドライババージョン</summary>
        private const string DrvVersion = "20241210/b";

        /// <summary>製品名称</summary>
        private const string DrvProdName = "COEIROINKv2";

        /// <summary>テキスト合成の上限文字数</summary>
        private const int DrvTextMaxLength = 0;

        /// <summary>固有な CID のクラス毎の差分値 (変更不可)</summary>
        private const int CidBase = 90000;

        /// <summary>アバター数</summary>
        private const int MaxAvators = 9999;

        /// <summary>1行とみなす最大文字数</summary>
        private const int SplitLine = 8000;

        // COEIROINKv2
        private VvoxBase.ApiProxy CoeiroInkv2TalkProxy = null;

        // 排他制御用
        public System.Threading.SemaphoreSlim Semaphore = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Output device name stored by SetPlayDev and copied onto the proxy right before each
        /// Speak call, so a change takes effect on the next playback; the cid passed to SetPlayDev
        /// is ignored.
        /// </summary>
        private string PlayDeviceName = "";

        //*************************************************************************************************************************
        // 以下、COEIROINKv2の全てのアバターが対象
        // ※アバターの喋る速さ等を揃える場合に利用

        // COEIROINKv2
        private ScDriver.ScSpeakerDefinition[] CoeiroInkv2ToNames =
        {
            new ScDriver.ScSpeakerDefinition(0, "つくよみちゃん（れいせい）", 90001),
            new ScDriver.ScSpeakerDefinition(0, "つくよみちゃん（おしとやか）", 90002),
            new ScDriver.ScSpeakerDefinition(0, "つくよみちゃん（げんき）", 90003),
            new ScDriver.ScSpeakerDefinition(0, "MANA（のーまる）", 90005),
            new ScDriver.ScSpeakerDefinition(0, "MANA（いっしょうけんめい）", 90006),
            new ScDriver.ScSpeakerDefinition(0, "MANA（ごきげん）", 90007),
            new ScDriver.ScSpeakerDefinition(0, "MANA+（ふくれっつら）", 90008),
            new ScDriver.ScSpeakerDefinition(0, "おふとんP（のーまる）", 90009),
            new ScDriver.ScSpeakerDefinition(0, "おふとんP（ナレーション）", 90010),
            new ScDriver.ScSpeakerDefinition(0, "おふとんP（かなしみ）", 90011),
            new ScDriver.ScSpeakerDefinition(0, "おふとんP（あせり）", 90012),
            new ScDriver.ScSpeakerDefinition(0, "ディアちゃん（のーまる）", 90013),
            new ScDriver.ScSpeakerDefinition(0, "アルマちゃん（のーまる）", 90017),
            new ScDriver.ScSpeakerDefinition(0, "KANA（えんげき）", 90021),
            new ScDriver.ScSpeakerDefinition(0, "KANA（のーまる）", 90022),
            new ScDriver.ScSpeakerDefinition(0, "おふとんP（よろこび）", 90027),
            new ScDriver.ScSpeakerDefinition(0, "おふとんP（ささやき）", 90028),
        };

        // ここまで
        //*************************************************************************************************************************

        //*************************************************************************************************************************
        // 共通部分
        //*************************************************************************************************************************
        /// <summary>コンストラクタ（固有の初期化処理）</summary>
        /// <param name="list">性別・アバター名・Cidリスト（省略可）</param>
        public ScDeviceDriver(ScDriver.ScSpeakerDefinition[] list)
        {
            // Uses a fixed local endpoint; the second constructor lets the caller supply another
            // one.
            BaseScDeviceDriver(list, "http://127.0.0.1:50032/v1");
        }

        /// <summary>コンストラクタ（エンドポイント指定）</summary>
        /// <param name="uriStr">エンドポイント文字列</param>
        public ScDeviceDriver(ScDriver.ScSpeakerDefinition[] list, string uriStr)
        {
            BaseScDeviceDriver(list, uriStr);
        }

        // 初期化処理の共通部分
        private void BaseScDeviceDriver(ScDriver.ScSpeakerDefinition[] list, string uriStr)
        {
            // 各種パラメータ
            // 以下のパラメータを設定した上で、継承元のコンストラクタを呼び出す
            // ① ScDrvName：COEIROINKv2 で秀丸（→推奨）保存のスタイルにしたい場合は、COEIROINKv2.Driver  秀丸保存のスタイルにしない場合は、COEIROINKv2.Driver@voicedrivers.example
            // ② ScDrvVersion：yyyymmdd/{a～z}形式の日付, 改版記号（省略可）
            // ③ ScDrvProdName：製品名
            // ④ ScDrvTextMaxLength：センテンス毎のテキストの最大文字数（0 = 無制限）

            // 固有の初期化処理
            ScDrvName = DrvName;
            // These base-class settings must be assigned before the list handling below, which
            // depends on ScCidBaseIndex.
            ScDrvVersion = DrvVersion;
            ScDrvProdName = DrvProdName;
            ScDrvTextMaxLength = DrvTextMaxLength;
            // Every fixed cid in this driver is an offset from this base. A caller entry with
            // FixedCid 5 becomes 90005, and unmatched voices are numbered from CidBase +
            // SplitLine.
            ScCidBaseIndex = CidBase;

            // 各種パラメータの取得
            AvatorParams = new Dictionary<int, AvatorParam>();

            // セーブ動作 → 引数のファイル名は拡張子無し（デフォルト） → .wav を付加 → .wav を認識しない製品向けに wav0 にリネーム
            ScDrvSaveAction = EnumScDrvSaveAction.ApiUse;

            // 引き数のリストの初期化 → リストを作り直し
            if (list != null)
            {
                // An empty array is treated like null, and the built-in definition table stays in
                // use.
                if (list.Length > 0)
                {
                    // The caller's array is stored as given. The loop below changes the caller's
                    // own definition objects in place, so each FixedCid must be passed as an
                    // offset, not as a final cid.
                    AvatorFixList = list;

                    // 引数で指定のアバターは、Cid を再採番
                    foreach (var chara in AvatorFixList)
                    {
                        // Renumbering happens exactly once per construction. Passing the same
                        // array to a second driver would add the base again, for example 5 → 90005
                        // → 180005.
                        chara.FixedCid = chara.FixedCid + ScCidBaseIndex; // ファイル名
                    }
                }
            }

            // アバターリストの初期化 → AvatorFixList が指定されている場合のみ適用
            if (AvatorFixList != null)
            {
                if (AvatorFixList.Length > 0)
                {
                    // A caller list replaces the whole built-in table. Only names in the caller's
                    // list keep fixed cids, and every other engine voice falls into the overflow
                    // range.
                    CoeiroInkv2ToNames = AvatorFixList;
                }
            }

            // Stays false while the voice list is being built. It is set at the end from whether
            // any voices were registered.
            IsAlive = false;
            // One proxy per driver instance. It is created before the connectivity check so that
            // the check and all later calls use the same endpoint.
            CoeiroInkv2TalkProxy = new VvoxBase.ApiProxy(driver: EnumScDriver.ScDrvCoeiroInkV2, uriStr: uriStr);

            // Any exception in this block, including a failed lookup, a duplicate key or a bad
            // parameter read, clears every voice. The driver then ends up unavailable instead of
            // half-filled.
            try
            {
                // 全アバター
                ScDriver.ScSpeakerDefinition defChara = default;

                // The next free cid is one past the largest defined cid. With the built-in table
                // that is 90028 + 1 = 90029.
                int icid = 1 + CoeiroInkv2ToNames.Select((v) => { return v.FixedCid; }).Max();

                // Overflow cids are kept at or above 98000, leaving room below for defined ones.
                // For the example above, 90029 is raised to 98000.
                if (icid < CidBase + SplitLine)
                {
                    icid = CidBase + SplitLine;
                }

                // When the engine can't be reached, nothing is registered, IsAlive becomes false,
                // and no alias is added.
                if (CoeiroInkv2TalkProxy.CheckConnectivity())
                {
                    //---------------------------------------------------------------
                    var CasterList = CoeiroInkv2TalkProxy.AvailableCasts();

                    // An engine that reports no voices leaves the dictionary empty, which also
                    // makes the driver unavailable.
                    if (CasterList.Count > 0)
                    {
                        // .Value は アバター名、.Key は エイリアスコード
                        foreach (var caster in CasterList)
                        {
                            // Overflow cids stop at 99998, since 90000 + 9999 = 99999. Starting
                            // from 98000 that allows 1999 unmatched voices. Once the limit is
                            // reached the loop ends, so later voices are not registered, even ones
                            // with a defined name.
                            if (icid >= CidBase + MaxAvators)
                            {
                                break;
                            }

                            var avator = new VvoxBase.AvatorParam();
                            // AvatorIndex holds the engine's own voice key; FixedCid, set below,
                            // is the key used in AvatorParams.
                            avator.AvatorIndex = caster.Key;
                            // Unmatched voices keep int.MaxValue here; a name match replaces it
                            // with the table's value.
                            avator.DisplayIndex = int.MaxValue;
                            avator.AvatorName = caster.Value;

                            // Names are compared exactly. First throws when no entry matches, and
                            // that exception is the path taken for voices outside the table.
                            try
                            {
                                // 定義されているアバター名と一致するかチェック
                                defChara = CoeiroInkv2ToNames.Where(v => v.AvatorName == avator.AvatorName).First();
                                // The table's cid and display order are used as given. If two
                                // engine voices match the same name, the second Add throws on the
                                // duplicate key and the outer catch clears everything.
                                avator.FixedCid = defChara.FixedCid;
                                avator.DisplayIndex = defChara.DisplayIndex;
                            }
                            catch (Exception)
                            {
                                // An unmatched voice takes the next overflow cid, for example
                                // 98000, then 98001 for the next one.
                                avator.FixedCid = icid;
                                // Marks cids that came from the overflow counter rather than from
                                // the definition table.
                                avator.IsOutsideCidList = true;
                                icid++;
                            }

                            // アバター毎の追加情報
                            AvatorParams.Add(avator.FixedCid, avator);

                            // PitchScale
                            var p = CoeiroInkv2TalkProxy.GetAvatorParams(avator.AvatorIndex) as VvoxBase.Coeiroinkv2Params;

                            // 音量[volumeScale] 0.00～2.00;
                            // スピードスケール[speedScale] 0.50～2.00;
                            // 抑揚[intonationScale] 0.00～2.00;
                            // 音高[pitchScale] -0.15～0.15;
                            // 文頭の無音時間[prePhonemeLength] 0.00～1.50;
                            // 文末の無音時間[postPhonemeLength] 0.00～1.50;
                            avator.VoiceEffects_default = new Dictionary<EnumVoiceEffect, EffectValueInfo>
                            {
                                {EnumVoiceEffect.volume, new EffectValueInfo( (Decimal)p.volumeScale, 0.0m, 2.00m, 0.01m) },
                                {EnumVoiceEffect.speed, new EffectValueInfo( (Decimal)p.speedScale, 0.50m, 2.00m, 0.01m) },
                                {EnumVoiceEffect.pitch, new EffectValueInfo( (Decimal)p.pitchScale, -0.15m, 0.15m, 0.01m) },
                                {EnumVoiceEffect.intonation, new EffectValueInfo( (Decimal)p.intonationScale, 0.00m, 2.00m, 0.01m) },
                                {EnumVoiceEffect.prephoneme, new EffectValueInfo( (Decimal)p.prePhonemeLength, 0.00m, 1.50m, 0.01m) },
                                {EnumVoiceEffect.postphoneme, new EffectValueInfo( (Decimal)p.postPhonemeLength, 0.00m, 1.50m, 0.01m) },
                            };
                            // Built as dictionaries separate from the defaults, with their own
                            // EffectValueInfo objects. Editing a current value therefore leaves
                            // the default intact, and ResetVoiceEffect can copy it back. Both
                            // start from the values the engine reports for this voice, as the
                            // ranges above describe.
                            avator.VoiceEffects = new Dictionary<EnumVoiceEffect, EffectValueInfo>
                            {
                                {EnumVoiceEffect.volume, new EffectValueInfo( (Decimal)p.volumeScale, 0.0m, 2.00m, 0.01m) },
                                {EnumVoiceEffect.speed, new EffectValueInfo( (Decimal)p.speedScale, 0.50m, 2.00m, 0.01m) },
                                {EnumVoiceEffect.pitch, new EffectValueInfo( (Decimal)p.pitchScale, -0.15m, 0.15m, 0.01m) },
                                {EnumVoiceEffect.intonation, new EffectValueInfo( (Decimal)p.intonationScale, 0.00m, 2.00m, 0.01m) },
                                {EnumVoiceEffect.prephoneme, new EffectValueInfo( (Decimal)p.prePhonemeLength, 0.00m, 1.50m, 0.01m) },
                                {EnumVoiceEffect.postphoneme, new EffectValueInfo( (Decimal)p.postPhonemeLength, 0.00m, 1.50m, 0.01m) },
                            };

                            // The engine gets no emotion settings, so both emotion dictionaries
                            // start empty. That makes ResetVoiceEmotion loop over nothing for
                            // these voices.
                            avator.VoiceEmotions_default = new Dictionary<string, EffectValueInfo>();
                            avator.VoiceEmotions = new Dictionary<string, EffectValueInfo>();
                        }
                    }
                }
                else
                {
                    // ●起動失敗
                    AvatorParams.Clear();
                }
                // 全アバター ここまで
            }
            catch (Exception)
            {
                // ●起動失敗
                AvatorParams.Clear();
            }

            // 利用可否
            IsAlive = AvatorParams.Count == 0 ? false : true;

            // //＊＊＊＊＊＊＊＊＊＊＊＊ エイリアスコードの嵩増し ＊＊＊＊＊＊＊＊＊＊＊＊
            // アバター固定の性別が無いので「0」で定義

            // When a caller's entry at offset 0 already holds CidBase, that voice stays there and
            // no alias is added.
            if (IsAlive && !AvatorParams.ContainsKey(CidBase))
            {
                // エイリアスコードの追加 … アバターの利用状況に依存しないように擬似的なエイリアスを追加する
                // ここでスレッド処理すると落ちるので同期処理
                VvoxBase.AvatorParam alias = new VvoxBase.AvatorParam();

                // Takes the first entry the dictionary enumerates. The alias speaks with that
                // voice's engine index.
                var avator = AvatorParams.First().Value;
                int firstId = avator.FixedCid;

                // The alias takes CidBase itself (90000), which no overflow voice uses.
                alias.FixedCid = CidBase;
                alias.DisplayIndex = 0;
                alias.AvatorIndex = AvatorParams[firstId].AvatorIndex;
                alias.AvatorName = AvatorParams[firstId].AvatorName;
                alias.IsAliasCode = true;
                // The alias shares the same dictionary objects as the first voice instead of
                // getting copies. Changing or resetting effects through either cid therefore
                // changes both.
                alias.VoiceEffects = AvatorParams[firstId].VoiceEffects;
                alias.VoiceEmotions = AvatorParams[firstId].VoiceEmotions;
                alias.VoiceEffects_default = AvatorParams[firstId].VoiceEffects_default;
                alias.VoiceEmotions_default = AvatorParams[firstId].VoiceEmotions_default;

                // 辞書に追加
                AvatorParams.Add(alias.FixedCid, alias);
            }
            // //＊＊＊＊＊＊＊＊＊＊＊＊ エイリアスコードの嵩増し ＊＊＊＊＊＊＊＊＊＊＊＊
        }

        /// <summary>
        /// Repeated calls do nothing after the first. Only the voice dictionary is cleared; the
        /// proxy and semaphore are left as they are.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (Disposed)
            {
                return;
            }

            if (disposing)
            {
                // After this, any cid lookup in AvatorParams fails with KeyNotFoundException.
                AvatorParams.Clear();
            }

            Disposed = true;
        }

        // Add 2024/12/13
        public void Dispose()
        {
            // Always passes true, so the dictionary is cleared on this path.
            Dispose(true);
        }

        //*************************************************************************************************************************
        // 以下、COEIROINKv2 固有処理
        //*************************************************************************************************************************
        public override double Play(int cid, string talkText)
        {
            // Measures only time spent after the semaphore is acquired, so waiting for another
            // playback is excluded.
            var sw = new Stopwatch();
            // The cid is mapped to a dictionary key, and AvatorSelect turns that key into the
            // engine's own voice index; an unknown cid throws here, before the semaphore is taken.
            int avatorIndex = ConvertAvatorIndex(cid);
            // AvatorSelect returns the engine's voice index stored for this key, or 0 when the key
            // is absent.
            int avator = AvatorSelect(avatorIndex);

            AvatorSelect(avatorIndex);

            // Both apply methods are empty in this driver. Effects reach the engine only through
            // the parameter object built below.
            ApplyEffectParameters(avatorIndex);
            ApplyEmotionParameters(avatorIndex);

            // 排他処理
            Semaphore.Wait();
            // IsBusy is raised only while this call holds the semaphore, and it is cleared in the
            // finally block before release.
            IsBusy = true;

            sw.Start();

            try
            {
                // Current effect values are stored as decimal and converted to double here. A
                // voice missing any of the six effect keys throws KeyNotFoundException, which the
                // finally block still handles.
                var parameters = new VvoxBase.Coeiroinkv2Params {
                    intonationScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.intonation].value),
                    pitchScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.pitch].value),
                    speedScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.speed].value),
                    volumeScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.volume].value),
                    prePhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                    postPhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                };

                // The device name is set on the shared proxy while the semaphore is held, so
                // concurrent playbacks don't swap devices mid-call.
                CoeiroInkv2TalkProxy.PlayDeviceName = PlayDeviceName;

                CoeiroInkv2TalkProxy.Speak(avator, parameters, talkText);
            }
            finally
            {
                sw.Stop();
                IsBusy = false;

                // Release is reached on every path, failures included; otherwise every later Play
                // call would wait forever.
                Semaphore.Release();
                // 排他処理 ここまで
            }

            // Elapsed milliseconds from acquiring the semaphore to finishing Speak, returned as a
            // double. An exception from Speak reaches the caller instead.
            return sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// Same flow as the single-text Play, with the texts combined into one request.
        /// </summary>
        public override double Play(int cid, string[] talkTexts)
        {
            var sw = new Stopwatch();

            int avatorIndex = ConvertAvatorIndex(cid);
            int avator = AvatorSelect(avatorIndex);

            ApplyEffectParameters(avatorIndex);
            ApplyEmotionParameters(avatorIndex);

            // 排他処理
            Semaphore.Wait();
            IsBusy = true;

            // Like the single-text overload, timing starts only after the semaphore is held.
            sw.Start();

            try
            {
                var parameters = new VvoxBase.Coeiroinkv2Params
                {
                    intonationScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.intonation].value),
                    pitchScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.pitch].value),
                    speedScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.speed].value),
                    volumeScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.volume].value),
                    prePhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                    postPhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                };

                // 2025/11/11 0:54 ライン区切で送る方法 → \n または Environment.NewLine を String.Join() すると、連続で入力される
                string s = string.Join("", (talkTexts));

                // As in the single-text overload, the device name is set while the semaphore is
                // held.
                CoeiroInkv2TalkProxy.PlayDeviceName = PlayDeviceName;

                // COEIROINKv2は、AvatorParams を引き数にする
                CoeiroInkv2TalkProxy.Speak(avator, parameters, s);
            }
            finally
            {
                sw.Stop();
                IsBusy = false;

                Semaphore.Release();
                // 排他処理 ここまで
            }

            // One elapsed time is returned for the combined text, not one per element.
            return sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// Returns at once; the task isn't returned, so the caller can't wait for it or see its
        /// errors.
        /// </summary>
        public override void PlayAsync(int cid, string talkText)
        {
            // Concurrent calls wait on the semaphore one at a time. This code does not fix the
            // order in which waiting tasks acquire it.
            Task.Run(() =>
            {
                // The cid lookup runs before the semaphore is taken, so an exception here ends
                // the task without holding it.
                int avatorIndex = ConvertAvatorIndex(cid);
                int avator = AvatorSelect(avatorIndex);

                ApplyEffectParameters(avatorIndex);
                ApplyEmotionParameters(avatorIndex);

                // 排他処理
                Semaphore.Wait();
                IsBusy = true;

                // Failures in building parameters or in Speak are swallowed. Execution continues
                // to the release below, so the semaphore is freed on those paths.
                try
                {
                    var parameters = new VvoxBase.Coeiroinkv2Params
                    {
                        intonationScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.intonation].value),
                        pitchScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.pitch].value),
                        speedScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.speed].value),
                        volumeScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.volume].value),
                        prePhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                        postPhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                    };

                    CoeiroInkv2TalkProxy.PlayDeviceName = PlayDeviceName;

                    // COEIROINKv2は、AvatorParams を引き数にする
                    CoeiroInkv2TalkProxy.Speak(avator, parameters, talkText);
                }
                catch (Exception)
                {
                }

                // Runs after the catch, not in a finally block; it is reached whenever the try
                // block either completes or throws.
                IsBusy = false;
                Semaphore.Release();
                // 排他処理 ここまで
            });
        }

        /// <summary>
        /// Background version of the multi-text Play; nothing is reported back to the caller.
        /// </summary>
        public override void PlayAsync(int cid, string[] talkTexts)
        {
            Task.Run(() =>
            {
                // As in the single-text PlayAsync, lookup happens before the semaphore is held.
                int avatorIndex = ConvertAvatorIndex(cid);
                int avator = AvatorSelect(avatorIndex);

                ApplyEffectParameters(avatorIndex);
                ApplyEmotionParameters(avatorIndex);

                // 排他処理
                Semaphore.Wait();
                IsBusy = true;

                try
                {
                    var parameters = new VvoxBase.Coeiroinkv2Params
                    {
                        intonationScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.intonation].value),
                        pitchScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.pitch].value),
                        speedScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.speed].value),
                        volumeScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.volume].value),
                        prePhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                        postPhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                    };

                    // 2025/11/11 0:54 ライン区切で送る方法 → \n または Environment.NewLine を String.Join() すると、連続で入力される
                    string s = string.Join("", (talkTexts));

                    CoeiroInkv2TalkProxy.PlayDeviceName = PlayDeviceName;

                    // COEIROINKv2は、AvatorParams を引き数にする
                    CoeiroInkv2TalkProxy.Speak(avator, parameters, s);
                }
                catch (Exception)
                {
                }

                IsBusy = false;
                Semaphore.Release();
                // 排他処理 ここまで
            });
        }

        /// <summary>
        /// Saving does not take the semaphore, so it can run at the same time as playback through
        /// the same proxy. It returns 0.0 once the file is written; a failure reaches the caller.
        /// </summary>
        public override double Save(int cid, string talkText, string saveFilename)
        {
            int avatorIndex = ConvertAvatorIndex(cid);
            int avator = AvatorSelect(avatorIndex);

            ApplyEffectParameters(avatorIndex);
            ApplyEmotionParameters(avatorIndex);

            try
            {
                // Uses the same current effect values as playback, so a saved file matches what
                // Play would produce.
                var parameters = new VvoxBase.Coeiroinkv2Params
                {
                    intonationScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.intonation].value),
                    pitchScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.pitch].value),
                    speedScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.speed].value),
                    volumeScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.volume].value),
                    prePhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                    postPhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                };

                // The proxy writes the file from saveFilename; this method only passes the name
                // through.
                CoeiroInkv2TalkProxy.Save(avator, parameters, talkText, saveFilename);
            }
            catch (Exception)
            {
                // throw; rethrows the original exception with its stack trace intact.
                throw;
            }

            return 0.0;
        }

        /// <summary>
        /// Failures while saving reach the caller, as in the single-text Save.
        /// </summary>
        public override double Save(int cid, string[] talkTexts, string saveFilename)
        {
            int avatorIndex = ConvertAvatorIndex(cid);
            int avator = AvatorSelect(avatorIndex);

            ApplyEffectParameters(avatorIndex);
            ApplyEmotionParameters(avatorIndex);

            try
            {
                var parameters = new VvoxBase.Coeiroinkv2Params
                {
                    intonationScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.intonation].value),
                    pitchScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.pitch].value),
                    speedScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.speed].value),
                    volumeScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.volume].value),
                    prePhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                    postPhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                };

                // 2025/11/11 0:54 ライン区切で送る方法 → \n または Environment.NewLine を String.Join() すると、連続で入力される
                string s = string.Join("", (talkTexts));

                CoeiroInkv2TalkProxy.Save(avator, parameters, s, saveFilename);
            }
            catch (Exception)
            {
                throw;
            }

            return 0.0;
        }

        /// <summary>
        /// Copies every default emotion value back into the current entry with the same key. Voices
        /// built here have no emotions, so nothing changes for them.
        /// </summary>
        public override void ResetVoiceEmotion(int cid)
        {
            int avatorIndex = ConvertAvatorIndex(cid);
            // An unregistered key makes this indexer throw KeyNotFoundException.
            foreach (var element in AvatorParams[avatorIndex].VoiceEmotions_default)
            {
                AvatorParams[avatorIndex].VoiceEmotions[element.Key].value = element.Value.value;
            }

            ApplyEmotionParameters(avatorIndex);
        }

        /// <summary>
        /// Restores each current effect to the value the engine reported at construction. For
        /// example, a speed edited to 1.50 returns to the voice's default.
        /// </summary>
        public override void ResetVoiceEffect(int cid)
        {
            int avatorIndex = ConvertAvatorIndex(cid);
            foreach (var element in AvatorParams[avatorIndex].VoiceEffects_default)
            {
                // Only the value is copied, while the range and step stay as they were. For the
                // alias, this also resets the first voice because the two share dictionaries.
                AvatorParams[avatorIndex].VoiceEffects[element.Key].value = element.Value.value;
            }

            ApplyEffectParameters(avatorIndex);
        }

        /// <summary>
        /// AvatorSelect only reads the dictionary. Every Play and Save call looks the voice up
        /// again from the cid it is given.
        /// </summary>
        public override void SetAvator(int cid)
        {
            int avatorIndex = ConvertAvatorIndex(cid);
            AvatorSelect(avatorIndex);
        }

        /// <summary>
        /// Maps an AvatorParams key to the engine's voice index. An absent key yields 0 and does
        /// not throw.
        /// </summary>
        private int AvatorSelect(int avatorIndex)
        {
            if (AvatorParams.ContainsKey(avatorIndex)) {
                return AvatorParams[avatorIndex].AvatorIndex;
            }

            return 0;
        }

        /// <summary>
        /// No emotion handling for this engine; it is kept so that the shared call sequence in Play
        /// and Save stays the same.
        /// </summary>
        private void ApplyEmotionParameters(int avatorIndex)
        {
            // COEIROINKv2 = false
        }

        /// <summary>
        /// Effects are sent with each request instead of being pushed ahead of time, so there is
        /// nothing to apply here.
        /// </summary>
        private void ApplyEffectParameters(int avatorIndex)
        {
            // COEIROINKv2 = false
        }

        // Add 2025/11/11 10:06
        public override void SetPlayDev(int cid, string devName)
        {
            // NAudioを使った再生の場合は、再度接続?が必要
            PlayDeviceName = devName;
        }
    }
}

/*
 * Exposes a local speech-synthesis HTTP engine as a driver. The constructor asks the engine,
 * through ApiProxy, for its available voices, gives each one a fixed CID and stores its parameters
 * in AvatorParams under that CID. Play, PlayAsync and Save then turn a caller CID back into the
 * key the engine reported for that voice, pack the voice's current effect values into a
 * VoiceVoxParams and hand the text to the proxy. Play and PlayAsync share one semaphore, so their
 * Speak calls never overlap, and each copies PlayDeviceName onto the proxy just before speaking.
 * The Reset methods copy each voice's default values back over its current ones.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using ScDriver;
using ScDriver.VvoxBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net.Http;
using System.Diagnostics;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace ScDriver.VoiceVoxNemo2nd
{
    /// <summary>
    /// Keeps one AvatorParams entry per voice, keyed by fixed CID. Every public call first passes
    /// its cid through ConvertAvatorIndex and then uses the result to index AvatorParams.
    /// </summary>
    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        private const string DrvName = "VOICEVOXNEMO.Driver@speechdriver.example";
        private const string DrvVersion = "20241210/b";
        private const string DrvProdName = "VOICEVOXNemo2ND";
        private const int DrvTextMaxLength = 0;


        /// <summary>
        /// All fixed CIDs are at or above this base. The constructor adds it to caller-supplied
        /// offsets, and the base value itself is kept for the alias voice.
        /// </summary>
        private const int CidBase = 120000;
        /// <summary>
        /// Caps the CID range. The voice loop stops once the next unmatched CID reaches CidBase +
        /// MaxAvators, which is 129999.
        /// </summary>
        private const int MaxAvators = 9999;
        /// <summary>
        /// Unmatched voices are numbered upward from at least CidBase + SplitLine (128000), which
        /// keeps them above the fixed CIDs in the default name table.
        /// </summary>
        private const int SplitLine = 8000;


        /// <summary>
        /// One proxy is shared by every call. Its PlayDeviceName is overwritten before each Speak.
        /// </summary>
        private ApiProxy VoiceVoxNemoTalkProxy;


        /// <summary>
        /// Initial and maximum count are both 1, so only one Play or PlayAsync Speak runs at a
        /// time. Because the field is public, code outside this class can wait on it too.
        /// </summary>
        public System.Threading.SemaphoreSlim Semaphore = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Stays empty until SetPlayDev is called. A single name applies to every voice.
        /// </summary>
        private string PlayDeviceName = "";



        /// <summary>
        /// Default name table. When a voice reported by the engine has a name equal to an entry
        /// here, it takes that entry's FixedCid and DisplayIndex. A non-empty AvatorFixList
        /// replaces this table.
        /// </summary>
        private ScSpeakerDefinition[] VoiceVoxNemo2Names =
        {
            // 女声
            new ScSpeakerDefinition(0, "女声1（ノーマル）", CidBase + 1),
            new ScSpeakerDefinition(0, "女声2（ノーマル）", CidBase + 2),
            new ScSpeakerDefinition(0, "女声3（ノーマル）", CidBase + 3),
            new ScSpeakerDefinition(0, "女声4（ノーマル）", CidBase + 4),
            new ScSpeakerDefinition(0, "女声5（ノーマル）", CidBase + 5),
            new ScSpeakerDefinition(0, "女声6（ノーマル）", CidBase + 6),
            // 男声
            new ScSpeakerDefinition(0, "男声1（ノーマル）", CidBase + 21),
            new ScSpeakerDefinition(0, "男声2（ノーマル）", CidBase + 22),
            new ScSpeakerDefinition(0, "男声3（ノーマル）", CidBase + 23),
        };


        /// <summary>
        /// Uses a built-in local endpoint. The other overload takes the address from the caller.
        /// </summary>
        public ScDeviceDriver(ScSpeakerDefinition[] list) {
            BaseScDeviceDriver(list, "http://127.0.0.1:50121");
        }


        public ScDeviceDriver(ScSpeakerDefinition[] list, string uriStr) {
            BaseScDeviceDriver(list, uriStr);
        }

        /// <summary>
        /// Shared body of both constructors. It loads voices from the engine once, and IsAlive then
        /// reflects whether any voice was loaded.
        /// </summary>
        private void BaseScDeviceDriver(ScSpeakerDefinition[] list, string uriStr) {

            ScDrvName = DrvName;
            ScDrvVersion = DrvVersion;
            ScDrvProdName = DrvProdName;
            ScDrvTextMaxLength = DrvTextMaxLength;
            ScCidBaseIndex = CidBase;
            // Created fresh here, so each driver instance starts with an empty voice table.
            AvatorParams = new Dictionary<int, AvatorParam>();

            ScDrvSaveAction = EnumScDrvSaveAction.ApiUse;

            //アバター名称リストの指定
            if (list != null && list.Length > 0) {
                // The caller's FixedCid values are treated as offsets, so an entry of 5 becomes
                // 120005. The addition is made on the caller's own objects, not on copies.
                AvatorFixList = list;
                foreach (var def in AvatorFixList) {
                    def.FixedCid += ScCidBaseIndex;
                }
            }
            // Whenever AvatorFixList is non-empty it becomes the name table; otherwise the nine
            // built-in entries stay.
            if (AvatorFixList != null && AvatorFixList.Length > 0) {
                VoiceVoxNemo2Names = AvatorFixList;
            }



            // APIの接続確認(false:接続不通)
            IsAlive = false;

            // VoiceVoxNemoTalk生成
            VoiceVoxNemoTalkProxy = new ApiProxy(EnumScDriver.ScDrvVoiceVoxNemo2nd, uriStr);


            // 合成音声を取り出す
            try {


                // アバター固定CIDの最大値を求める
                ScSpeakerDefinition avator = null;  
                // Next free CID for unmatched voices. With the default table the largest FixedCid
                // is 120023, which gives 120024, and the next line raises that to 128000.
                var smax = 1 + VoiceVoxNemo2Names.Select(v => v.FixedCid).Max();
                // A caller list with offsets above 8000 keeps smax above this floor. Offsets of
                // 9998 or more push smax to 129999, and then the loop below stops before loading
                // any voice.
                if (smax < CidBase + SplitLine) smax = CidBase + SplitLine;


                // 疎通確認(false:応答がない
                var bFlagCon = VoiceVoxNemoTalkProxy.CheckConnectivity();


                // 疎通があればアバター情報を取得
                if (bFlagCon) { 

                    // AVAILABLE取得
                    var availableCasts = VoiceVoxNemoTalkProxy.AvailableCasts();
                    // An empty result skips the loop. AvatorParams stays empty, so IsAlive ends up
                    // false.
                    if (availableCasts.Count > 0) {


                        // 全AVAILABLEのアバター情報を取得
                        foreach (var availableCast in availableCasts) {

                            // アバター増加数の制限
                            if (smax >= CidBase + MaxAvators) break;


                            // 取得したAVAILABLEのアバター情報の作成
                            VvoxBase.AvatorParam avatorParam = new VvoxBase.AvatorParam();
                            // The engine's key for this voice. AvatorSelect later returns it, and
                            // it is passed on to Speak and Save.
                            avatorParam.AvatorIndex = availableCast.Key;
                            // Keeps the largest possible DisplayIndex unless the name table
                            // supplies one, which happens only for listed voices.
                            avatorParam.DisplayIndex = int.MaxValue;
                            avatorParam.AvatorName = availableCast.Value;


                            // First throws when no name matches, so the catch below is the path
                            // for unlisted voices. When the table holds duplicate names, the
                            // earliest entry wins.
                            try {


                                // 名称リストで再補完する場合

                                // 取得したAVAILABLEのアバター情報をベースに含まれるAvatorName固定名称情報(SpeakerName)を検索する
                                avator = VoiceVoxNemo2Names.Where(v => v.AvatorName == avatorParam.AvatorName).First();

                                // 検索ヒットしたアバター名称のFixedCID,順序Indexを再補完する。
                                avatorParam.FixedCid = avator.FixedCid;
                                // If two engine voices share a listed name, both resolve to the
                                // same FixedCid. The second Add then throws, and the outer catch
                                // empties the whole table.
                                avatorParam.DisplayIndex = avator.DisplayIndex;

                            }
                            catch (Exception)
                            {

                                // 名称リストで再補完できない場合
                                avatorParam.FixedCid = smax;
                                // Marks voices whose CID was assigned here rather than taken from
                                // the name table.
                                avatorParam.IsOutsideCidList = true;
                                // Example: the first two unmatched voices get 128000 and 128001,
                                // and the cap check at the top of the loop sees the increased
                                // value.
                                smax++;

                            }


                            // 得られたアバターのAvator情報をすべて保存
                            AvatorParams.Add(avatorParam.FixedCid, avatorParam);


                            // エフェクト情報の補完
                            VoiceVoxNemoParams param = VoiceVoxNemoTalkProxy.GetAvatorParams(availableCast.Key) as VoiceVoxNemoParams;


                            // The `as` cast yields null if the proxy returns a different type;
                            // reading param then throws into the outer catch, which empties every
                            // voice. Defaults and current values are built as separate objects, so
                            // changing a current value leaves its default intact for
                            // ResetVoiceEffect.
                            avatorParam.VoiceEffects_default = new Dictionary<EnumVoiceEffect, EffectValueInfo>  // エフェクト初期値
								{
									{ EnumVoiceEffect.volume,    new EffectValueInfo((decimal)param.volumeScale , 0.00M, 2.00M, 0.01M)},
									{ EnumVoiceEffect.speed,    new EffectValueInfo((decimal)param.speedScale  , 0.50M, 2.00M, 0.01M)},
									{ EnumVoiceEffect.pitch,     new EffectValueInfo((decimal)param.pitchScale  , (-0.15M), 0.15M, 0.01M)},
									{ EnumVoiceEffect.intonation,     new EffectValueInfo((decimal)param.intonationScale , 0.00M, 2.00M, 0.01M)},
                                    { EnumVoiceEffect.prephoneme, new EffectValueInfo((decimal)param.prePhonemeLength, 0.00M, 1.50M, 0.01M)},
                                    { EnumVoiceEffect.postphoneme, new EffectValueInfo((decimal)param.postPhonemeLength, 0.00M, 1.50M, 0.01M)}
								};


                            // Same starting values and limits as the defaults. For example, pitch
                            // is limited to -0.15 through 0.15, while volume and intonation run
                            // from 0.00 to 2.00, all in steps of 0.01.
                            avatorParam.VoiceEffects = new Dictionary<EnumVoiceEffect, EffectValueInfo>  // エフェクト現在値
								{
                                    { EnumVoiceEffect.volume,     new EffectValueInfo((decimal)param.volumeScale , 0.00M, 2.00M, 0.01M)},
                                    { EnumVoiceEffect.speed,     new EffectValueInfo((decimal)param.speedScale  , 0.50M, 2.00M, 0.01M)},
                                    { EnumVoiceEffect.pitch,      new EffectValueInfo((decimal)param.pitchScale  , (-0.15M), 0.15M, 0.01M)},
                                    { EnumVoiceEffect.intonation,      new EffectValueInfo((decimal)param.intonationScale , 0.00M, 2.00M, 0.01M)},
                                    { EnumVoiceEffect.prephoneme, new EffectValueInfo((decimal)param.prePhonemeLength, 0.00M, 1.50M, 0.01M)},
                                    { EnumVoiceEffect.postphoneme, new EffectValueInfo((decimal)param.postPhonemeLength, 0.00M, 1.50M, 0.01M)}



                                };

                            // Emotion tables stay empty for this engine, so ResetVoiceEmotion has
                            // nothing to copy.
                            avatorParam.VoiceEmotions_default = new Dictionary<string, EffectValueInfo>  // エモーション初期値
                            {
                            };

                            avatorParam.VoiceEmotions = new Dictionary<string, EffectValueInfo>  // エモーション現在値
                            {
                            };
                        }
                    }
                }
                else
                {
                    // 応答がない場合、AVAILABLE=0としとみなし、アバター情報を空にする。
                    AvatorParams.Clear();
                }
            }
            catch (Exception)
            {
                // Any failure during loading, even one on a later voice, discards the voices
                // already added, so no partial table is kept.
                AvatorParams.Clear();
            }


            // API接続不通ならば、ドライバも動作不能となる
            IsAlive = (AvatorParams.Count > 0);

            // Adds an alias voice at ID CidBase (120000) that speaks as the first voice in
            // AvatorParams. It shares that voice's effect and emotion dictionaries by reference,
            // so an adjustment made to either one shows up in both.
            // When a caller's entry at offset 0 already holds CidBase, that voice stays there and
            // no alias is added.
            if (IsAlive && !AvatorParams.ContainsKey(CidBase))
            {

                // アナウンスサーバーのアバター（アナウンス用）－これは個別配置のみ
                VvoxBase.AvatorParam avatorParam2 = new VvoxBase.AvatorParam();
                int avatorCid = AvatorParams.First().Value.FixedCid;
                avatorParam2.FixedCid = CidBase;
                avatorParam2.AvatorIndex = AvatorParams[avatorCid].AvatorIndex;
                avatorParam2.DisplayIndex = 0;
                avatorParam2.AvatorName = AvatorParams[avatorCid].AvatorName;
                // Marks this entry as a second CID for a voice already in the table rather than a
                // separate engine voice.
                avatorParam2.IsAliasCode = true;
                avatorParam2.VoiceEffects = AvatorParams[avatorCid].VoiceEffects;
                avatorParam2.VoiceEmotions = AvatorParams[avatorCid].VoiceEmotions;
                avatorParam2.VoiceEffects_default = AvatorParams[avatorCid].VoiceEffects_default;
                avatorParam2.VoiceEmotions_default = AvatorParams[avatorCid].VoiceEmotions_default;
                AvatorParams.Add(avatorParam2.FixedCid, avatorParam2);
            }


        }


        /// <summary>
        /// 情報破棄処理
        /// </summary>
        /// <param name="disposing"></param>
        public override void Dispose(bool disposing) {
            // Repeated calls return at once, so the table is cleared only once.
            if (Disposed) return;
            if (disposing)
            {
                // Only the disposing path empties the voice table. After that, any indexing of
                // AvatorParams throws KeyNotFoundException.
                AvatorParams.Clear();
            }
            Disposed = true;
        }

        /// <summary>
        /// 情報破棄処理
        /// </summary>
        public void Dispose() {
            // Delegates with disposing set to true so that the voice table is cleared.
            Dispose(true);
        }


        /// <summary>
		/// 再生（同期）
		/// </summary>
		/// <param name="cid">駆動する音声合成アバターのCID</param>
		/// <param name="talkText">再生する内容</param>
		/// <returns>応答時間（ミリ秒）</returns>
		public override double Play(int cid, string talkText) {
            // Timing starts only after the semaphore is acquired, so time spent waiting for
            // another Play is not counted.
            Stopwatch sw = new Stopwatch();
            // A CID with no voice throws here, before the semaphore is taken.
            var avatorIndex = ConvertAvatorIndex(cid);
            // Engine key for the voice, or 0 when the resolved CID has no entry.
            var avatorselect = AvatorSelect(avatorIndex);

            AvatorSelect(avatorIndex);
            // Both Apply methods return at once. Effect values reach the engine only through the
            // VoiceVoxParams built below, which is read inside the lock.
            ApplyEffectParameters(avatorIndex);
            ApplyEmotionParameters(avatorIndex);

            // Blocks until any running Play or PlayAsync has finished its Speak.
            this.Semaphore.Wait();
            IsBusy = true;
            sw.Start();

            try
            {

                // 発声実行（プレイ）
                var param = new VoiceVoxParams()
                {
                    intonationScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.intonation].value),
                    pitchScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.pitch].value),
                    speedScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.speed].value),
                    volumeScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.volume].value),
                    prePhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                    postPhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                };

                // Set inside the lock because the proxy is shared. A SetPlayDev call takes effect
                // from the next Play.
                VoiceVoxNemoTalkProxy.PlayDeviceName = PlayDeviceName;
                // Speak is called synchronously, so the measured time covers the whole call.
                VoiceVoxNemoTalkProxy.Speak(avatorselect, param, talkText);

            }
            finally
            {
                sw.Stop();
                IsBusy = false;
                // Release has to run on every path, failures included, or every later call would
                // block.
                this.Semaphore.Release();
            }
            // ElapsedMilliseconds is a whole-millisecond long that is widened to double, so 1234.7
            // ms comes back as 1234.
            return sw.ElapsedMilliseconds;
		}


		/// <summary>
		/// 再生（同期）
		/// </summary>
		/// <param name="cid">駆動する音声合成アバターのCID</param>
		/// <param name="talkTexts">再生する内容</param>
		/// <returns>応答時間（ミリ秒）</returns>
		public override double Play(int cid, string[] talkTexts) {

            Stopwatch sw = new Stopwatch();
			var avatorIndex = ConvertAvatorIndex(cid);
            // avidx is the engine key; effect values are still read through avatorIndex, which is
            // the dictionary key.
            var avidx = AvatorSelect(avatorIndex);
            ApplyEffectParameters(avatorIndex);
            ApplyEmotionParameters(avatorIndex);

            this.Semaphore.Wait();
            IsBusy = true;
            sw.Start();

            try
            {

                // 発声実行（プレイ）
                var param = new VoiceVoxParams()
                {
                    intonationScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.intonation].value),
                    pitchScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.pitch].value),
                    speedScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.speed].value),
                    volumeScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.volume].value),
                    prePhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                    postPhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                };
                // Joins with no separator, so ["Good", "morning"] is spoken as "Goodmorning". A
                // null element adds nothing. A null array throws inside the try, so the semaphore
                // is still released.
                var buf = string.Join("", talkTexts);

                VoiceVoxNemoTalkProxy.PlayDeviceName = PlayDeviceName;
                VoiceVoxNemoTalkProxy.Speak(avidx, param, buf);

            }
            finally
            {
                sw.Stop();
                IsBusy = false;
                this.Semaphore.Release();
            }
            return sw.ElapsedMilliseconds;
		}

		/// <summary>
		/// 再生（非同期）
		/// </summary>
		/// <param name="cid">駆動する音声合成アバターのCID</param>
		/// <param name="talkText">再生する内容</param>
		public override void PlayAsync(int cid, string talkText) {

            // Returns to the caller at once. The lookup, the wait and Speak all run on a
            // thread-pool thread, so the caller gets no timing and no error. A failed lookup ends
            // the task before the semaphore is taken.
            Task.Run(() =>
            {
                var avatorIndex = ConvertAvatorIndex(cid);
                var avatorselect = AvatorSelect(avatorIndex);

                ApplyEffectParameters(avatorIndex);
                ApplyEmotionParameters(avatorIndex);

                // Taken after the lookups. SemaphoreSlim does not promise that concurrent
                // PlayAsync calls speak in the order they were made.
                this.Semaphore.Wait();
                IsBusy = true;

                try
                {

                    // 発声実行（プレイ）
                    var param = new VoiceVoxParams()
                    {
                        intonationScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.intonation].value),
                        pitchScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.pitch].value),
                        speedScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.speed].value),
                        volumeScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.volume].value),
                        prePhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                        postPhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.postphoneme].value),

                    };
                    VoiceVoxNemoTalkProxy.PlayDeviceName = PlayDeviceName;
                    VoiceVoxNemoTalkProxy.Speak(avatorselect, param, talkText);

                }
                catch (Exception)
                {

                }

                // Reached after the catch on any Speak or parameter error. The semaphore is
                // released, and the error is dropped.
                IsBusy = false;
                this.Semaphore.Release();
            });
        }

        /// <summary>
        /// 再生（非同期・複数行編）
        /// </summary>
        /// <param name="cid">駆動する音声合成アバターのCID</param>
        /// <param name="talkTexts">再生する内容の配列</param>
        public override void PlayAsync(int cid, string[] talkTexts) {

            Task.Run(() =>
            {
                var avatorIndex = ConvertAvatorIndex(cid);
                var avatorselect = AvatorSelect(avatorIndex);

                ApplyEffectParameters(avatorIndex);
                ApplyEmotionParameters(avatorIndex);

                this.Semaphore.Wait();
                IsBusy = true;



                try
                {

                    // 発声実行（プレイ）
                    var param = new VoiceVoxParams()
                    {
                        intonationScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.intonation].value),
                        pitchScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.pitch].value),
                        speedScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.speed].value),
                        volumeScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.volume].value),
                        prePhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                        postPhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.postphoneme].value),
                    };
                    // Same join as Play: the pieces are concatenated with nothing between them.
                    var buf = string.Join("", talkTexts);
                    VoiceVoxNemoTalkProxy.PlayDeviceName = PlayDeviceName;
                    VoiceVoxNemoTalkProxy.Speak(avatorselect, param, buf);


                }
                catch (Exception)
                {

                }

                IsBusy = false;
                // Releasing here lets the next waiting Play or PlayAsync proceed.
                this.Semaphore.Release();
            });
        }

		/// <summary>
		/// 合成保存（同期：保存完了まで待たされる）
		/// </summary>
		/// <param name="cid">駆動する音声合成アバターのCID</param>
		/// <param name="talkText">保存する内容</param>
		/// <param name="saveFilename">保存するWaveファイル名</param>
		/// <returns>応答時間（ミリ秒）</returns>
		public override double Save(int cid, string talkText, string saveFilename) {

            // Save takes neither the semaphore nor IsBusy, so it can run while a Play is speaking
            // through the same proxy.
            var avatorIndex = ConvertAvatorIndex(cid);
            var avatorselect = AvatorSelect(avatorIndex);
            ApplyEffectParameters(avatorIndex);
            ApplyEmotionParameters(avatorIndex);

            try
            {
                var prms = new VoiceVoxParams()
                {
                    intonationScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.intonation].value),
                    pitchScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.pitch].value),
                    speedScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.speed].value),
                    volumeScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.volume].value),
                    prePhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                    postPhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.postphoneme].value),

                };
                // Writes to saveFilename through the proxy. PlayDeviceName is not passed.
                VoiceVoxNemoTalkProxy.Save(avatorselect, prms, talkText, saveFilename);

            }
            catch (Exception) { throw; }

            // Returns 0 rather than the elapsed time; a failed save reaches the caller.
            return 0;
		}

		/// <summary>
		/// 合成保存（同期：保存完了まで待たされる）
		/// </summary>
		/// <param name="cid">駆動する音声合成アバターのCID</param>
		/// <param name="talkTexts">保存する内容</param>
		/// <param name="saveFilename">保存するWaveファイル名</param>
		/// <returns>応答時間（ミリ秒）</returns>
		public override double Save(int cid, string[] talkTexts, string saveFilename) {

            var avatorIndex = ConvertAvatorIndex(cid);
            var avatorselect = AvatorSelect(avatorIndex);
            ApplyEffectParameters(avatorIndex);
            ApplyEmotionParameters(avatorIndex);

            try
            {
                var prms = new VoiceVoxParams()
                {
                    intonationScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.intonation].value),
                    pitchScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.pitch].value),
                    speedScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.speed].value),
                    volumeScale = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.volume].value),
                    prePhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.prephoneme].value),
                    postPhonemeLength = Convert.ToDouble(AvatorParams[avatorIndex].VoiceEffects[EnumVoiceEffect.postphoneme].value),

                };
                // Same no-separator join as the other multi-text overloads.
                var buf = string.Join("", talkTexts);
                VoiceVoxNemoTalkProxy.Save(avatorselect, prms, buf, saveFilename);

            }
            catch (Exception) { throw; }

            // Gives the same fixed 0 result as the single-text overload.
            return 0;
		}


		/// <summary>
		/// 個別の音声感情パラメータを初期化
		/// </summary>
		/// <param name="cid">初期化を実行する音声合成アバターのCID</param>
		public override void ResetVoiceEmotion(int cid) {
            // With no emotion entries the loop body never runs, so the call amounts to the CID
            // lookup.
            var avatorIndex = ConvertAvatorIndex(cid);
            foreach (var item in AvatorParams[avatorIndex].VoiceEmotions_default)
            {
                AvatorParams[avatorIndex].VoiceEmotions[item.Key].value = item.Value.value;
            }
            ApplyEmotionParameters(avatorIndex);
        }


        /// <summary>
        /// 個別の音声エフェクトパラメータを初期化
        /// </summary>
        /// <param name="cid">初期化を実行する音声合成アバターのCID</param>
        public override void ResetVoiceEffect(int cid) {
            // Copies only the value field of each default entry into the matching current entry.
            // For example, a speed raised to 1.50 returns to whatever the engine reported at load.
            var avatorIndex = ConvertAvatorIndex(cid);
            foreach (var item in AvatorParams[avatorIndex].VoiceEffects_default)
            {
                AvatorParams[avatorIndex].VoiceEffects[item.Key].value = item.Value.value;
            }
            ApplyEffectParameters(avatorIndex);
        }


        /// <summary>
        /// CIDに合ったアバターに切替え
        /// </summary>
        /// <param name="cid">駆動する音声合成アバターのCID</param>
        public override void SetAvator(int cid) {
            // Only resolves the CID. The key AvatorSelect returns is discarded, and no driver
            // state changes.
            var avatorIndex = ConvertAvatorIndex(cid);
            AvatorSelect(avatorIndex);
        }


        /// <summary>
        ///指定したアバターを駆動準備する
        /// </summary>
        /// <param name="avatorIndex">駆動する音声合成アバター固有のIndex</param>
        private int AvatorSelect(int avatorIndex) {
            // Returns the engine key stored for this dictionary key, or 0 when absent. Callers
            // pass that 0 on to Speak or Save unchanged.
            if (AvatorParams.ContainsKey(avatorIndex)) {
                return AvatorParams[avatorIndex].AvatorIndex;
            }
            return 0;
        }

        /// <summary>
        /// 駆動準備したアバターに個別の音声感情パラメータを設定
        /// </summary>
        /// <param name="avatorIndex">駆動する音声合成アバター固有のIndex</param>
        private void ApplyEmotionParameters(int avatorIndex) {
            // Sends nothing to the engine; emotion values are never forwarded.
            return;
        }


		/// <summary>
		/// 駆動準備したアバターに個別の音声エフェクトパラメータを設定
		/// </summary>
		/// <param name="avatorIndex">駆動する音声合成アバター固有のIndex</param>
		private void ApplyEffectParameters(int avatorIndex) {
            // Effect values are sent with each call in VoiceVoxParams instead.
            return;
        }


        /// <summary>
        /// cid is ignored. The name applies to all voices and is copied to the proxy on the next
        /// Play or PlayAsync.
        /// </summary>
        public override void SetPlayDev(int cid, string devName)
        {
            PlayDeviceName = devName;
        }

    }

}

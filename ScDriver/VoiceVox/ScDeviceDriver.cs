using ScDriver;
using ScDriver.StaticResource;
using ScDriver.VvoxBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;

namespace ScDriver.VoiceVox
{
    /// <summary>
    /// VOICEVOX互換エンジン共通のドライバ。VOICEVOX以外の互換エンジン（2nd含む）は、
    /// このクラスを継承して定数（ドライバ名・CidBase・EnumScDriver・既定URI）だけを渡す。
    /// </summary>
    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        private const string DrvName = "VOICEVOX.Driver@speechdriver.example";
        private const string DrvVersion = "20241210/b";
        private const string DrvProdName = "VOICEVOX";
        private const int DrvTextMaxLength = 0;


        private const int CidBase = 10000;
        private const int MaxAvators = 9999;
        private const int SplitLine = 8000;


        private ApiProxy VoiceVoxTalkProxy;


        public System.Threading.SemaphoreSlim Semaphore = new System.Threading.SemaphoreSlim(1, 1);
        private string PlayDeviceName = "";


        /// <summary>
        /// No built-in voice table: only the caller's list names voices. Empty when none is given.
        /// </summary>
        private ScSpeakerDefinition[] VoiceVoxNames = { };


        public ScDeviceDriver(ScSpeakerDefinition[] list) {
            BaseScDeviceDriver(list, "http://127.0.0.1:50021", DrvName, DrvVersion, DrvProdName, CidBase, EnumScDriver.ScDrvVoiceVox);
        }


        public ScDeviceDriver(ScSpeakerDefinition[] list, string uriStr) {
            BaseScDeviceDriver(list, uriStr, DrvName, DrvVersion, DrvProdName, CidBase, EnumScDriver.ScDrvVoiceVox);
        }

        /// <summary>
        /// 派生ドライバ（互換エンジン）用：定数を受け取って初期化する
        /// </summary>
        protected ScDeviceDriver(ScSpeakerDefinition[] list, string uriStr, string drvName, string drvVersion, string drvProdName, int cidBase, EnumScDriver driver) {
            BaseScDeviceDriver(list, uriStr, drvName, drvVersion, drvProdName, cidBase, driver);
        }

        private void BaseScDeviceDriver(ScSpeakerDefinition[] list, string uriStr, string drvName, string drvVersion, string drvProdName, int cidBase, EnumScDriver driver) {

            ScDrvName = drvName;
            ScDrvVersion = drvVersion;
            ScDrvProdName = drvProdName;
            ScDrvTextMaxLength = DrvTextMaxLength;
            ScCidBaseIndex = cidBase;
            AvatorParams = new Dictionary<int, AvatorParam>();

            ScDrvSaveAction = EnumScDrvSaveAction.ApiUse;

            //アバター名称リストの指定
            if (list != null && list.Length > 0) {
                AvatorFixList = list;
                foreach (var def in AvatorFixList) {
                    // The caller's FixedCid is an offset from this driver's CidBase; the
                    // definition objects are changed in place.
                    def.FixedCid += ScCidBaseIndex;
                }
                VoiceVoxNames = AvatorFixList;
            }


            // APIの接続確認(false:接続不通)
            IsAlive = false;

            // VoiceVoxTalk生成
            VoiceVoxTalkProxy = new ApiProxy(driver, uriStr);


            // 合成音声を取り出す
            try {


                // アバター固定CIDの最大値を求める
                ScSpeakerDefinition avator = null;
                // Voices not in the list count up from CidBase + SplitLine, or from one past the
                // list's highest cid if that is higher. An empty list starts at the floor.
                var smax = 1 + VoiceVoxNames.Select(v => v.FixedCid).DefaultIfEmpty(ScCidBaseIndex).Max();
                if (smax < ScCidBaseIndex + SplitLine) smax = ScCidBaseIndex + SplitLine;


                // 疎通確認(false:応答がない
                var bFlagCon = VoiceVoxTalkProxy.CheckConnectivity();


                // 疎通があればアバター情報を取得
                if (bFlagCon) {

                    // AVAILABLE取得
                    var availableCasts = VoiceVoxTalkProxy.AvailableCasts();

                    // 全AVAILABLEのアバター情報を取得
                    foreach (var availableCast in availableCasts) {

                        // アバター増加数の制限
                        if (smax >= ScCidBaseIndex + MaxAvators) break;


                        // 取得したAVAILABLEのアバター情報の作成
                        VvoxBase.AvatorParam avatorParam = new VvoxBase.AvatorParam();
                        avatorParam.AvatorIndex = availableCast.Key;
                        avatorParam.DisplayIndex = int.MaxValue;
                        avatorParam.AvatorName = availableCast.Value;


                        // 名称リストで再補完する場合
                        avator = VoiceVoxNames.FirstOrDefault(v => v.AvatorName == avatorParam.AvatorName);
                        if (avator != null) {

                            // 検索ヒットしたアバター名称のFixedCID,順序Indexを再補完する。
                            avatorParam.FixedCid = avator.FixedCid;
                            avatorParam.DisplayIndex = avator.DisplayIndex;
                        }
                        else
                        {
                            // 名称リストで再補完できない場合
                            avatorParam.FixedCid = smax;
                            avatorParam.IsOutsideCidList = true;
                            smax++;
                        }


                        // 得られたアバターのAvator情報をすべて保存
                        AvatorParams.Add(avatorParam.FixedCid, avatorParam);


                        // エフェクト情報の補完
                        ProdAvatorParams param = VoiceVoxTalkProxy.GetAvatorParams(availableCast.Key);


                        // Each voice starts from the engine's own values. Allowed ranges:
                        // volume, intonation 0.00 to 2.00; speed 0.50 to 2.00; pitch -0.15 to
                        // 0.15; pauses 0.00 to 1.50; step 0.01 throughout.
                        avatorParam.VoiceEffects_default = MakeEffects(param);  // エフェクト初期値
                        avatorParam.VoiceEffects = MakeEffects(param);          // エフェクト現在値

                        avatorParam.VoiceEmotions_default = new Dictionary<string, EffectValueInfo>();  // エモーション初期値
                        avatorParam.VoiceEmotions = new Dictionary<string, EffectValueInfo>();          // エモーション現在値
                    }
                }
            }
            catch (Exception)
            {
                // A failure at any point discards every voice gathered so far.
                AvatorParams.Clear();
            }


            // API接続不通ならば、ドライバも動作不能となる
            IsAlive = (AvatorParams.Count > 0);

            // Adds an alias voice at CidBase that speaks as the first voice and shares its effect
            // and emotion dictionaries by reference, unless a caller's entry at offset 0 holds it.
            if (IsAlive && !AvatorParams.ContainsKey(ScCidBaseIndex))
            {

                // アナウンスサーバーのアバター（アナウンス用）－これは個別配置のみ
                VvoxBase.AvatorParam avatorParam2 = new VvoxBase.AvatorParam();
                int avatorCid = AvatorParams.First().Value.FixedCid;
                avatorParam2.FixedCid = ScCidBaseIndex;
                avatorParam2.AvatorIndex = AvatorParams[avatorCid].AvatorIndex;
                avatorParam2.DisplayIndex = 0;
                avatorParam2.AvatorName = AvatorParams[avatorCid].AvatorName;
                avatorParam2.IsAliasCode = true;
                avatorParam2.VoiceEffects = AvatorParams[avatorCid].VoiceEffects;
                avatorParam2.VoiceEmotions = AvatorParams[avatorCid].VoiceEmotions;
                avatorParam2.VoiceEffects_default = AvatorParams[avatorCid].VoiceEffects_default;
                avatorParam2.VoiceEmotions_default = AvatorParams[avatorCid].VoiceEmotions_default;
                AvatorParams.Add(avatorParam2.FixedCid, avatorParam2);
            }


        }

        /// <summary>
        /// エンジンの値からエフェクト表を作る（初期値・現在値で別インスタンス）
        /// </summary>
        private Dictionary<EnumVoiceEffect, EffectValueInfo> MakeEffects(ProdAvatorParams param) {
            return new Dictionary<EnumVoiceEffect, EffectValueInfo>
            {
                { EnumVoiceEffect.volume,      new EffectValueInfo((decimal)param.volumeScale , 0.00M, 2.00M, 0.01M)},
                { EnumVoiceEffect.speed,       new EffectValueInfo((decimal)param.speedScale  , 0.50M, 2.00M, 0.01M)},
                { EnumVoiceEffect.pitch,       new EffectValueInfo((decimal)param.pitchScale  , (-0.15M), 0.15M, 0.01M)},
                { EnumVoiceEffect.intonation,  new EffectValueInfo((decimal)param.intonationScale , 0.00M, 2.00M, 0.01M)},
                { EnumVoiceEffect.prephoneme,  new EffectValueInfo((decimal)param.prePhonemeLength, 0.00M, 1.50M, 0.01M)},
                { EnumVoiceEffect.postphoneme, new EffectValueInfo((decimal)param.postPhonemeLength, 0.00M, 1.50M, 0.01M)}
            };
        }

        /// <summary>
        /// 現在のエフェクト値から発声パラメータを作る
        /// </summary>
        private ProdAvatorParams MakeParams(int avatorIndex) {
            var effects = AvatorParams[avatorIndex].VoiceEffects;
            return new VoiceVoxParams()
            {
                intonationScale = Convert.ToDouble(effects[EnumVoiceEffect.intonation].value),
                pitchScale = Convert.ToDouble(effects[EnumVoiceEffect.pitch].value),
                speedScale = Convert.ToDouble(effects[EnumVoiceEffect.speed].value),
                volumeScale = Convert.ToDouble(effects[EnumVoiceEffect.volume].value),
                prePhonemeLength = Convert.ToDouble(effects[EnumVoiceEffect.prephoneme].value),
                postPhonemeLength = Convert.ToDouble(effects[EnumVoiceEffect.postphoneme].value),
            };
        }


        /// <summary>
        /// 情報破棄処理
        /// </summary>
        /// <param name="disposing"></param>
        public override void Dispose(bool disposing) {
            if (Disposed) return;
            if (disposing)
            {
                AvatorParams.Clear();
            }
            Disposed = true;
        }

        /// <summary>
        /// 情報破棄処理
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }


        /// <summary>
        /// 再生（同期）
        /// </summary>
        /// <param name="cid">駆動する音声合成アバターのCID</param>
        /// <param name="talkText">再生する内容</param>
        /// <returns>応答時間（ミリ秒）</returns>
        public override double Play(int cid, string talkText) {
            // The cid is checked before the semaphore is taken, so an unknown cid throws to the
            // caller without leaving the semaphore held.
            var avatorIndex = ConvertAvatorIndex(cid);
            this.Semaphore.Wait();
            IsBusy = true;

            Stopwatch sw = new Stopwatch();
            var avatorselect = AvatorSelect(avatorIndex);
            sw.Start();

            try
            {
                // 発声実行（プレイ）
                VoiceVoxTalkProxy.PlayDeviceName = PlayDeviceName;
                VoiceVoxTalkProxy.Speak(avatorselect, MakeParams(avatorIndex), talkText);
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
        /// 再生（同期）
        /// </summary>
        /// <param name="cid">駆動する音声合成アバターのCID</param>
        /// <param name="talkTexts">再生する内容</param>
        /// <returns>応答時間（ミリ秒）</returns>
        public override double Play(int cid, string[] talkTexts) {
            // The lines are joined with no separator and spoken as one utterance.
            return Play(cid, string.Join("", talkTexts));
        }

        /// <summary>
        /// 再生（非同期）
        /// </summary>
        /// <param name="cid">駆動する音声合成アバターのCID</param>
        /// <param name="talkText">再生する内容</param>
        public override void PlayAsync(int cid, string talkText) {

            var avatorIndex = ConvertAvatorIndex(cid);

            // The call returns at once; a failure inside the task is swallowed.
            Task.Run(() =>
            {
                this.Semaphore.Wait();
                IsBusy = true;

                var avatorselect = AvatorSelect(avatorIndex);

                try
                {
                    // 発声実行（プレイ）
                    VoiceVoxTalkProxy.PlayDeviceName = PlayDeviceName;
                    VoiceVoxTalkProxy.Speak(avatorselect, MakeParams(avatorIndex), talkText);
                }
                catch (Exception) { }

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
            PlayAsync(cid, string.Join("", talkTexts));
        }

        /// <summary>
        /// 合成保存（同期：保存完了まで待たされる）
        /// </summary>
        /// <param name="cid">駆動する音声合成アバターのCID</param>
        /// <param name="talkText">保存する内容</param>
        /// <param name="saveFilename">保存するWaveファイル名</param>
        /// <returns>応答時間（ミリ秒）</returns>
        public override double Save(int cid, string talkText, string saveFilename) {

            var avatorIndex = ConvertAvatorIndex(cid);
            var avatorselect = AvatorSelect(avatorIndex);

            VoiceVoxTalkProxy.Save(avatorselect, MakeParams(avatorIndex), talkText, saveFilename);

            // Save does not take the semaphore and, as its siblings do, returns 0; a failure
            // reaches the caller.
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
            return Save(cid, string.Join("", talkTexts), saveFilename);
        }


        /// <summary>
        /// 個別の音声感情パラメータを初期化
        /// </summary>
        /// <param name="cid">初期化を実行する音声合成アバターのCID</param>
        public override void ResetVoiceEmotion(int cid) {
            var avatorIndex = ConvertAvatorIndex(cid);
            foreach (var item in AvatorParams[avatorIndex].VoiceEmotions_default)
            {
                AvatorParams[avatorIndex].VoiceEmotions[item.Key].value = item.Value.value;
            }
        }


        /// <summary>
        /// 個別の音声エフェクトパラメータを初期化
        /// </summary>
        /// <param name="cid">初期化を実行する音声合成アバターのCID</param>
        public override void ResetVoiceEffect(int cid) {
            var avatorIndex = ConvertAvatorIndex(cid);
            foreach (var item in AvatorParams[avatorIndex].VoiceEffects_default)
            {
                AvatorParams[avatorIndex].VoiceEffects[item.Key].value = item.Value.value;
            }
        }


        /// <summary>
        /// CIDに合ったアバターに切替え
        /// </summary>
        /// <param name="cid">駆動する音声合成アバターのCID</param>
        public override void SetAvator(int cid) {
            var avatorIndex = ConvertAvatorIndex(cid);
            AvatorSelect(avatorIndex);
        }


        /// <summary>
        ///指定したアバターを駆動準備する
        /// </summary>
        /// <param name="avatorIndex">駆動する音声合成アバター固有のIndex</param>
        private int AvatorSelect(int avatorIndex) {
            // Turns a driver CID into the engine's own style id.
            return AvatorParams[avatorIndex].AvatorIndex;
        }

        public override void SetPlayDev(int cid, string devName)
        {
            // The device applies to every voice. The cid argument is not used.
            PlayDeviceName = devName;
        }

    }

}

/*
 * Drives a running desktop speech product by remote-controlling its WPF window: the constructor
 * attaches to the product's process, walks every preset tab and preset, and registers one voice
 * per preset under a cid, reading the sliders' shown values as that voice's starting and default
 * effects and emotions. Play, PlayAsync and Save then share one path: select the voice's tab and
 * preset, push its stored effect and emotion values into the sliders, type the text, and press
 * play or save. The sliders and buttons are shared by every voice, so the Semaphore keeps these
 * three from interleaving their window operations. Derived drivers reuse all of this by passing
 * their own constants to the protected constructor.
 */
namespace ScDriver.VOICEROID2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Diagnostics;
    using Codeer.Friendly;
    using Codeer.Friendly.Dynamic;
    using Codeer.Friendly.Windows;
    using Codeer.Friendly.Windows.Grasp;
    using RM.Friendly.WPFStandardControls;

    /// <summary>
    /// ソフトウェアドライバ（WPFの画面を操作する）
    /// ScBaseDriverを継承する。同じ画面構成の AITalk5 と GynoidTalk はこのクラスを継承して定数だけを渡す。
    /// </summary>
    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        //ドライバ名
        private const string DrvName = "VOICEROID2.Driver@voicedriver.example";

        //ドライババージョン（ＹＹＹＹＭＭＤＤ_ＲＲＲＲ形式）
        private const string DrvVersion = "20250101/c";

        //製品名
        private const string DrvProdName = "VOICEROID2";

        //テキスト文字数の上限値
        private const int DrvTextMaxLength = 0;   // 0:上限なし

        //開始用CID値（ドライバ全体で一意でなければならない）
        private const int CidBase = 2000;

        //生成できる最大アバター数（次のドライバのCidBaseを越えない）
        private const int MaxAvators = 1000;

        //メインウインドウのタイトル
        private const string MainWindowTitle = @"^VOICEROID2";

        // The window is WPF: its controls are found by their index path in the logical tree of
        // the main window. A change in the product's layout moves these paths.
        private static readonly int[] PresetTabPath = { 0, 0, 0 };
        /// <summary>
        /// Each array is a path of child indexes taken step by step from the main window; for
        /// example PlayButtonPath { 0, 1, 1, 0 } and StopButtonPath { 0, 1, 1, 1 } are neighbouring
        /// children of the same parent.
        /// </summary>
        private static readonly int[] PresetListPath = { 0, 0, 1 };
        private static readonly int[] TalkTextBoxPath = { 0, 1, 0 };
        private static readonly int[] PlayButtonPath = { 0, 1, 1, 0 };
        private static readonly int[] StopButtonPath = { 0, 1, 1, 1 };
        private static readonly int[] SaveButtonPath = { 0, 1, 1, 4 };
        private static readonly int[] VolumeSliderPath = { 0, 2, 0, 1 };
        private static readonly int[] SpeedSliderPath = { 0, 2, 1, 1 };
        private static readonly int[] PitchSliderPath = { 0, 2, 2, 1 };
        private static readonly int[] IntonationSliderPath = { 0, 2, 3, 1 };
        private static readonly int[] ShortPauseSliderPath = { 0, 2, 4, 1 };
        private static readonly int[] LongPauseSliderPath = { 0, 2, 5, 1 };
        // 感情パラメタの一覧（各行の子の EmotionSliderInRow 番目がスライダー）
        private static readonly int[] EmotionListPath = { 0, 2, 6 };
        /// <summary>
        /// Emotion slider paths are EmotionListPath with the row number and this index appended;
        /// for row 2 that gives { 0, 2, 6, 2, 1 }.
        /// </summary>
        private const int EmotionSliderInRow = 1;

        // 保存ダイアログのファイル名欄と保存ボタン
        private static readonly int[] SaveDialogFileNameZIndex = { 0, 0, 0 };
        /// <summary>
        /// These paths are resolved with IdentifyFromZIndex on the modal save dialog, not on the
        /// main window's logical tree.
        /// </summary>
        private static readonly int[] SaveDialogOkZIndex = { 1 };

        //処理プロセス
        private System.Diagnostics.Process ProductProcess;

        //本体UI
        WindowControl? uiTreeTop;

        //WindowsAppFriendの保持（解放されないよう保持しておく）
        Codeer.Friendly.Windows.WindowsAppFriend? _app;

        //--- UI部品

        WPFTabControl? presetTab;                //プリセットのタブ
        WPFListBox? presetList;                  //選択中タブのプリセット一覧
        WPFListBox? emotionList;                 //選択中プリセットの感情パラメタ一覧
        WPFTextBox? talkTextBox;
        WPFButtonBase? playButton;
        WPFButtonBase? stopButton;
        WPFButtonBase? saveButton;

        // 排他制御のためのセマフォ
        public SemaphoreSlim Semaphore = new(1, 1);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="list">CidBaseからの相対CIDで指定したアバター名称リスト</param>
        public ScDeviceDriver(ScSpeakerDefinition[] list)
            : this(list, DrvName, DrvVersion, DrvProdName, CidBase, MaxAvators, MainWindowTitle)
        {
        }

        /// <summary>
        /// 派生ドライバ（同じ画面構成の製品）用：定数を受け取って初期化する
        /// </summary>
        protected ScDeviceDriver(ScSpeakerDefinition[] list, string drvName, string drvVersion, string drvProdName, int cidBase, int maxAvators, string mainWindowTitle)
        {
            // The product-specific values come from the arguments, but the text length limit is
            // always this class's own DrvTextMaxLength.
            ScDrvName = drvName;
            ScDrvVersion = drvVersion;
            ScDrvProdName = drvProdName;
            ScDrvTextMaxLength = DrvTextMaxLength;
            ScCidBaseIndex = cidBase;
            AvatorParams = new Dictionary<int, ScDriver.AvatorParam>();
            ScDrvSaveAction = EnumScDrvSaveAction.GuiOperation;
            IsAlive = false;

            // キャラクタリストを外部から渡された場合
            if (list != null && list.Length != 0)
            {
                // The caller's array is kept and changed in place, so afterwards its entries hold
                // absolute cids; for example, offsets 0 and 1 become 2000 and 2001 with a CidBase
                // of 2000.
                AvatorFixList = list;
                foreach (var x in AvatorFixList)
                {
                    // cidを定義する（渡された定義をその場で書き換える）
                    x.FixedCid += ScCidBaseIndex;
                }
            }
            // names falls back to an empty array when AvatorFixList is null, so the lookups below
            // need no null checks.
            ScSpeakerDefinition[] names = AvatorFixList ?? new ScSpeakerDefinition[0];

            // The process is looked up with the window title pattern given to the constructor.
            ProductProcess = ScDriver.AItalk3.ScDeviceDriver.GetProductProcess(mainWindowTitle);
            try
            {
                // When no matching window is found, the driver is left with no voices.
                if (ProductProcess != null)
                {
                    // プロセスにアタッチ
                    _app = new WindowsAppFriend(ProductProcess);
                    // Every control below is resolved from this top window, so it must be set
                    // before any of them.
                    uiTreeTop = WindowControl.FromZTop(_app);

                    // 全ボイスで共通の部品を取得
                    presetTab = new WPFTabControl(uiTreeTop.IdentifyFromLogicalTreeIndex(PresetTabPath));
                    presetList = new WPFListBox(uiTreeTop.IdentifyFromLogicalTreeIndex(PresetListPath));
                    emotionList = new WPFListBox(uiTreeTop.IdentifyFromLogicalTreeIndex(EmotionListPath));
                    talkTextBox = new WPFTextBox(uiTreeTop.IdentifyFromLogicalTreeIndex(TalkTextBoxPath));
                    playButton = new WPFButtonBase(uiTreeTop.IdentifyFromLogicalTreeIndex(PlayButtonPath));
                    stopButton = new WPFButtonBase(uiTreeTop.IdentifyFromLogicalTreeIndex(StopButtonPath));
                    saveButton = new WPFButtonBase(uiTreeTop.IdentifyFromLogicalTreeIndex(SaveButtonPath));

                    // 名称リストにない話者は CidBase+1 から空いているCIDを振る
                    int index = cidBase + 1;
                    int avatorIndex = 0;
                    // Selecting a tab changes what the preset list shows, so presetList.ItemCount
                    // is read again after each tab change.
                    for (int t = 0; t < presetTab.ItemCount; t++)
                    {
                        presetTab.EmulateChangeSelectedIndex(t);
                        // Voices are numbered in tab order and then list order, so the same window
                        // layout always gives the same numbering.
                        for (int i = 0; i < presetList.ItemCount; i++)
                        {
                            // プリセットを選択（効果と感情の初期値はこの選択で表示される値）
                            presetList.EmulateChangeSelectedIndex(i);

                            var avatorParam = new AvatorParam();
                            // The counter also advances for a preset that is skipped further down,
                            // so AvatorIndex values can have gaps.
                            avatorParam.AvatorIndex = avatorIndex++;
                            // A voice not named in the caller's list keeps int.MaxValue here,
                            // while a named one takes its DisplayIndex from the list.
                            avatorParam.DisplayIndex = int.MaxValue;
                            avatorParam.AvatorName = ItemText(presetList, i);

                            // Names are matched by exact string equality with the preset's
                            // displayed text; when several entries share a name, the first one
                            // wins.
                            var def = names.FirstOrDefault(v => v.AvatorName == avatorParam.AvatorName);
                            if (def != null)
                            {
                                avatorParam.FixedCid = def.FixedCid;
                                avatorParam.DisplayIndex = def.DisplayIndex;
                            }
                            else
                            {
                                // Cids named in the list are skipped, and the counter stays below
                                // the next driver's CidBase; a voice that finds no cid is left out.
                                while (AvatorParams.ContainsKey(index) || names.Any(v => v.FixedCid == index))
                                {
                                    // Example with CidBase 2000 and listed cids 2000 and 2001: the
                                    // counter starts at 2001, skips it as listed, and the first
                                    // unnamed voice gets 2002, the next 2003.
                                    index++;
                                }
                                // With CidBase 2000 and 1000 voices the last usable cid is 2999;
                                // once the counter reaches 3000, every later unnamed preset is
                                // dropped while named ones are still registered.
                                if (index >= cidBase + maxAvators)
                                {
                                    continue;
                                }
                                avatorParam.FixedCid = index;
                                // This flag marks voices whose cid was handed out here rather than
                                // taken from the caller's list.
                                avatorParam.IsOutsideCidList = true;
                                index++;
                            }

                            // The sliders are shared by all voices; the preset position tells
                            // voices apart.
                            var ui = new AvatorUIParam();
                            // Only these two indexes differ between voices; AvatorSelect uses them
                            // to bring the voice's preset back into view before its values are
                            // applied.
                            ui.PresetTabIndex = t;
                            ui.IndexOnPresetTab = i;
                            ui.VolumeSlider = new WPFSlider(uiTreeTop.IdentifyFromLogicalTreeIndex(VolumeSliderPath));
                            ui.SpeedSlider = new WPFSlider(uiTreeTop.IdentifyFromLogicalTreeIndex(SpeedSliderPath));
                            ui.PitchSlider = new WPFSlider(uiTreeTop.IdentifyFromLogicalTreeIndex(PitchSliderPath));
                            ui.IntonationSlider = new WPFSlider(uiTreeTop.IdentifyFromLogicalTreeIndex(IntonationSliderPath));
                            ui.ShortPauseSlider = new WPFSlider(uiTreeTop.IdentifyFromLogicalTreeIndex(ShortPauseSliderPath));
                            ui.LongPauseSlider = new WPFSlider(uiTreeTop.IdentifyFromLogicalTreeIndex(LongPauseSliderPath));
                            // 感情パラメタのスライダーは名前で引けるように番号を持つ
                            ui.EmotionSliders = new Dictionary<int, WPFSlider>();
                            ui.EmotionSliderIndexs = new Dictionary<string, int>();
                            // The emotion list is read while this preset is selected, so each
                            // voice records the emotions shown for its own preset, and a preset
                            // that shows none gets an empty table.
                            for (int k = 0; k < emotionList.ItemCount; k++)
                            {
                                ui.EmotionSliders[k] = new WPFSlider(uiTreeTop.IdentifyFromLogicalTreeIndex(EmotionListPath.Concat(new[] { k, EmotionSliderInRow }).ToArray()));
                                // A later row with the same displayed name overwrites the earlier
                                // entry, so each name maps to one slider.
                                ui.EmotionSliderIndexs[ItemText(emotionList, k)] = k;
                            }
                            // ApplyEmotionParameters and MakeEmotions test this flag and do
                            // nothing for a voice without emotion sliders.
                            ui.WithEmotionParams = ui.EmotionSliders.Count != 0;
                            avatorParam.AvatorUI = ui;

                            // 表示されている値を初期値とする
                            avatorParam.VoiceEffects_default = MakeEffects(ui);
                            // Each MakeEffects or MakeEmotions call builds a new table, so the
                            // current values can change while the defaults keep what the sliders
                            // showed at start-up; the Reset methods rely on this.
                            avatorParam.VoiceEffects = MakeEffects(ui);
                            avatorParam.VoiceEmotions_default = MakeEmotions(ui);
                            avatorParam.VoiceEmotions = MakeEmotions(ui);

                            // Add throws on a duplicate cid, and that exception ends the
                            // enumeration through the catch below; voices registered before it
                            // remain.
                            AvatorParams.Add(avatorParam.FixedCid, avatorParam);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // スルー
            }
            // 1体でも登録できていること
            IsAlive = AvatorParams.Count != 0;  // 存在有効

            // A caller's entry at offset 0 already holds CidBase; that voice then stays there.
            if (IsAlive && !AvatorParams.ContainsKey(cidBase))
            {
                // 先頭のキャラクタを CID=CidBase に別名として登録する（テーブルは共有）
                var first = AvatorParams.First().Value as AvatorParam;
                // The alias uses the entry that AvatorParams.First() yields and shares its lock
                // and tables by reference, so a change made through either cid also applies to the
                // other.
                var alias = new AvatorParam();
                alias.FixedCid = cidBase;
                alias.AvatorIndex = first.AvatorIndex;
                // With the same LockObject, the alias and the original cannot have their sliders
                // written at the same time.
                alias.LockObject = first.LockObject;
                alias.DisplayIndex = 0;
                alias.AvatorName = first.AvatorName;
                alias.IsAliasCode = true;
                alias.AvatorUI = first.AvatorUI;
                alias.VoiceEffects = first.VoiceEffects;
                alias.VoiceEmotions = first.VoiceEmotions;
                alias.VoiceEffects_default = first.VoiceEffects_default;
                alias.VoiceEmotions_default = first.VoiceEmotions_default;
                AvatorParams.Add(alias.FixedCid, alias);
            }
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        public override void Dispose(bool disposing)
        {
            // Disposed makes a second call return at once, so the process connection is released
            // at most once.
            if (Disposed)
            {
                return;
            }
            if (disposing)
            {
                // After this, any call that looks up a cid in AvatorParams fails, so the driver
                // cannot be used again.
                AvatorParams.Clear();
                _app?.Dispose();
            }
            Disposed = true;
        }

        /// <summary>
        /// デストラクタ（IDisposableの実装）
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// 指定されたアバターで喋る同期版
        /// Play, PlayAsyncの処理が重なると同じアバターで音声再生が同時に行われ何かと不具合が起こるのでセマフォで排他制御をかける
        /// </summary>
        /// <param name="cid">キャラクターID</param>
        /// <param name="talkText">発声句</param>
        /// <returns>PlayTime値（単位：ミリ秒）</returns>
        public override double Play(int cid, string talkText)
        {
            // The cid is converted before the semaphore is taken, so a bad cid fails without
            // holding the lock.
            int avatorIndex = ConvertAvatorIndex(cid);
            System.Diagnostics.Stopwatch sw = new();
            // Play, PlayAsync and Save all take this semaphore; ResetVoiceEmotion,
            // ResetVoiceEffect and SetAvator write to the window without it.
            Semaphore.Wait();
            IsBusy = true;
            try
            {
                AvatorSelect(avatorIndex);
                ApplyEffectParameters(avatorIndex);
                ApplyEmotionParameters(avatorIndex);
                // The stopwatch starts after selection and slider writes, so the time returned
                // covers only TalkAndWait: waiting for earlier speech, typing, and speaking.
                sw.Start();
                TalkAndWait(talkText);
            }
            finally
            {
                sw.Stop();
                IsBusy = false;
                Semaphore.Release();
            }
            // In the finally block the semaphore is released and IsBusy cleared even when a step
            // throws, and the exception then reaches the caller.
            return sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// 指定されたアバターで喋る同期版（連結して１回で喋る）
        /// </summary>
        public override double Play(int cid, string[] talkTexts)
        {
            // The pieces are joined with no separator, so { "a", "b" } is spoken as "ab".
            string joinedString = string.Join("", talkTexts);
            return Play(cid, joinedString);
        }

        /// <summary>
        /// 指定されたアバターで喋る非同期版
        /// </summary>
        /// <param name="cid">キャラクターID</param>
        /// <param name="talkText">発声句</param>
        public override void PlayAsync(int cid, string talkText)
        {
            int avatorIndex = ConvertAvatorIndex(cid);
            // The task runs on the thread pool and the method returns before the semaphore is
            // taken, so the caller gets no result or completion signal; exceptions inside are
            // swallowed by the catch.
            Task.Run(() =>
            {
                Semaphore.Wait();
                IsBusy = true;
                try
                {
                    AvatorSelect(avatorIndex);
                    ApplyEffectParameters(avatorIndex);
                    ApplyEmotionParameters(avatorIndex);
                    TalkAndWait(talkText);
                }
                catch (Exception)
                {
                    // スルー
                }
                // These run after the catch, so a failed step still clears IsBusy and releases the
                // semaphore.
                IsBusy = false;
                Semaphore.Release();
            });
        }

        /// <summary>
        /// 指定されたアバターで喋る非同期版（連結して１回で喋る）
        /// </summary>
        public override void PlayAsync(int cid, string[] talkTexts)
        {
            string joinedString = string.Join("", talkTexts);
            PlayAsync(cid, joinedString);
        }

        /// <summary>
        /// 指定されたアバターの音声を製品の保存操作でファイルに保存
        /// </summary>
        /// <param name="cid">キャラクターID</param>
        /// <param name="talkText">発声句</param>
        /// <param name="saveFilename">保存先音声ファイルパス名</param>
        /// <returns>0</returns>
        public override double Save(int cid, string talkText, string saveFilename)
        {
            int avatorIndex = ConvertAvatorIndex(cid);
            // 保存もウインドウを操作するので再生と排他にする
            Semaphore.Wait();
            IsBusy = true;
            try
            {
                AvatorSelect(avatorIndex);
                ApplyEffectParameters(avatorIndex);
                ApplyEmotionParameters(avatorIndex);
                SaveAndWait(talkText, saveFilename);
            }
            finally
            {
                IsBusy = false;
                Semaphore.Release();
            }
            // The product writes the file itself, so no playing time is measured and 0 is returned
            // on success.
            return 0;
        }

        /// <summary>
        /// 指定されたアバターの音声をファイルに保存（連結して１回で保存）
        /// </summary>
        public override double Save(int cid, string[] talkTexts, string saveFilename)
        {
            string joinedString = string.Join("", talkTexts);
            return Save(cid, joinedString, saveFilename);
        }

        /// <summary>
        /// キャラクター感情を初期値に戻す
        /// </summary>
        public override void ResetVoiceEmotion(int cid)
        {
            int avatorIndex = ConvertAvatorIndex(cid);
            // Only keys in the defaults are copied back; the stored values are changed in place
            // and then pushed to the window.
            foreach (var item in AvatorParams[avatorIndex].VoiceEmotions_default)
            {
                AvatorParams[avatorIndex].VoiceEmotions[item.Key].value = item.Value.value;
            }
            ApplyEmotionParameters(avatorIndex);
        }

        /// <summary>
        /// キャラクター音声エフェクトを初期値に戻す
        /// </summary>
        public override void ResetVoiceEffect(int cid)
        {
            int avatorIndex = ConvertAvatorIndex(cid);
            foreach (var item in AvatorParams[avatorIndex].VoiceEffects_default)
            {
                AvatorParams[avatorIndex].VoiceEffects[item.Key].value = item.Value.value;
            }
            ApplyEffectParameters(avatorIndex);
        }

        /// <summary>
        /// メインで使うアバターを変更する
        /// </summary>
        /// <param name="cid"></param>
        public override void SetAvator(int cid)
        {
            int avatorIndex = ConvertAvatorIndex(cid);
            // This only changes the selected tab and preset; the voice's stored effect and emotion
            // values are not written to the sliders.
            AvatorSelect(avatorIndex);
        }

#region - #### 内部処理 ... VOICEROID2操作関係 ... ####

        /// <summary>
        /// スライダーの値から効果テーブルを作る
        /// </summary>
        private Dictionary<EnumVoiceEffect, EffectValueInfo> MakeEffects(AvatorUIParam ui)
        {
            // The six effects map one-to-one onto the six shared sliders, and each entry is read
            // from the slider's current position.
            return new Dictionary<EnumVoiceEffect, EffectValueInfo>
            {
                { EnumVoiceEffect.volume,     SliderValue(ui.VolumeSlider) },
                { EnumVoiceEffect.speed,      SliderValue(ui.SpeedSlider) },
                { EnumVoiceEffect.pitch,      SliderValue(ui.PitchSlider) },
                { EnumVoiceEffect.intonation, SliderValue(ui.IntonationSlider) },
                { EnumVoiceEffect.shortpause, SliderValue(ui.ShortPauseSlider) },
                { EnumVoiceEffect.longpause,  SliderValue(ui.LongPauseSlider) }
            };
        }

        /// <summary>
        /// 感情パラメタのスライダーから感情テーブルを作る（感情のないボイスは空）
        /// </summary>
        private Dictionary<string, EffectValueInfo> MakeEmotions(AvatorUIParam ui)
        {
            // A voice without emotion sliders gets an empty table, so the foreach in
            // ApplyEmotionParameters would have nothing to write.
            var emotions = new Dictionary<string, EffectValueInfo>();
            if (ui.WithEmotionParams)
            {
                foreach (var item in ui.EmotionSliderIndexs)
                {
                    emotions[item.Key] = SliderValue(ui.EmotionSliders[item.Value]);
                }
            }
            return emotions;
        }

        /// <summary>
        /// 一覧の項目の表示文字列（項目の Content を文字列にしたもの）
        /// </summary>
        private static string ItemText(WPFListBox list, int index)
        {
            // Content is read through a dynamic call into the product's process and turned into
            // text with ToString, so a non-string item gives whatever text its ToString returns.
            return list.GetItem(index).Dynamic().Content.ToString();
        }

        private static EffectValueInfo SliderValue(WPFSlider slider)
        {
            // The slider's current value, minimum and maximum are taken as decimals, and a fixed
            // 0.01 is passed as the fourth argument.
            return new EffectValueInfo((decimal)slider.Value, (decimal)slider.Minimum, (decimal)slider.Maximum, 0.01M);
        }

        /// <summary>
        /// プリセットのタブと位置でアバター選択
        /// </summary>
        private void AvatorSelect(int avatorIndex)
        {
            // The tab is chosen before the preset, because the preset index is only meaningful
            // within that tab's list.
            var ui = (AvatorParams[avatorIndex] as AvatorParam).AvatorUI;
            presetTab.EmulateChangeSelectedIndex(ui.PresetTabIndex);
            presetList.EmulateChangeSelectedIndex(ui.IndexOnPresetTab);
        }

        /// <summary>
        /// 感情値を反映
        /// </summary>
        private void ApplyEmotionParameters(int avatorIndex)
        {
            var avatorParam = AvatorParams[avatorIndex] as AvatorParam;
            // Voices without emotion sliders return before taking the lock.
            if (!avatorParam.AvatorUI.WithEmotionParams)
            {
                return;
            }
            // The lock is taken on the voice's LockObject while its table is read and written to
            // the sliders, so values changed under the same lock are not pushed half-updated.
            lock (avatorParam.LockObject)
            {
                foreach (var data in avatorParam.VoiceEmotions)
                {
                    // Each emotion name is turned into a row number and then into that row's
                    // slider; a name missing from EmotionSliderIndexs throws KeyNotFoundException.
                    avatorParam.AvatorUI.EmotionSliders[avatorParam.AvatorUI.EmotionSliderIndexs[data.Key]].EmulateChangeValue((double)data.Value.value);
                }
            }
        }

        /// <summary>
        /// エフェクト値を反映
        /// </summary>
        private void ApplyEffectParameters(int avatorIndex)
        {
            var avatorParam = AvatorParams[avatorIndex] as AvatorParam;
            var ui = avatorParam.AvatorUI;
            lock (avatorParam.LockObject)
            {
                foreach (var data in avatorParam.VoiceEffects)
                {
                    double value = (double)data.Value.value;
                    // Keys outside the six handled cases fall through the switch and are ignored.
                    switch (data.Key)
                    {
                        case EnumVoiceEffect.volume:
                            ui.VolumeSlider.EmulateChangeValue(value);
                            break;
                        case EnumVoiceEffect.speed:
                            ui.SpeedSlider.EmulateChangeValue(value);
                            break;
                        case EnumVoiceEffect.pitch:
                            ui.PitchSlider.EmulateChangeValue(value);
                            break;
                        case EnumVoiceEffect.intonation:
                            ui.IntonationSlider.EmulateChangeValue(value);
                            break;
                        case EnumVoiceEffect.shortpause:
                            ui.ShortPauseSlider.EmulateChangeValue(value);
                            break;
                        case EnumVoiceEffect.longpause:
                            ui.LongPauseSlider.EmulateChangeValue(value);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// テキストを入れて再生し、喋り終わるまで待つ
        /// </summary>
        private void TalkAndWait(string talkText)
        {
            // トークプロセス待機（停止ボタンは喋っている間だけ有効）
            while (stopButton.IsEnabled)
            {
                // The stop button is enabled only while speaking, so this loop first waits for any
                // earlier speech to end before the text is replaced.
                System.Threading.Thread.Sleep(10);
            }
            talkTextBox.EmulateChangeText(talkText);
            // This short pause comes between setting the text and pressing play.
            System.Threading.Thread.Sleep(10);
            // With Async, the click is sent without waiting for the product's UI to finish
            // handling it, so the polling loops below can run.
            playButton.EmulateClick(new Async());
            // Wait for the stop button to come on (speaking has started; at most about 5 s, since
            // empty or very short text may never be seen speaking), then to go off.
            for (int wait = 0; wait < 500 && !stopButton.IsEnabled; wait++)
            {
                // 500 polls of 10 ms bound the wait for speech to start at about 5 seconds; if it
                // never starts, the next loop ends at once.
                System.Threading.Thread.Sleep(10);
            }
            // This loop has no time limit: it returns only when the stop button goes off.
            while (stopButton.IsEnabled)
            {
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// テキストを入れて製品の保存ダイアログで保存し、書き終わるまで待つ
        /// </summary>
        private void SaveAndWait(string talkText, string saveFilename)
        {
            // Unlike TalkAndWait, this does not first wait for earlier speech to finish.
            talkTextBox.EmulateChangeText(talkText);
            System.Threading.Thread.Sleep(10);
            saveButton.EmulateClick(new Async());
            // 保存ダイアログにファイル名を入れて保存
            WindowControl dialog = uiTreeTop.WaitForNextModal();
            // The dialog is the next modal window owned by the main window; the file name is typed
            // into its text field before the OK button is pressed.
            dialog.IdentifyFromZIndex(SaveDialogFileNameZIndex).SetWindowText(saveFilename);
            // The OK button is pressed with a BM_CLICK message, using the constant defined on the
            // other driver class.
            dialog.IdentifyFromZIndex(SaveDialogOkZIndex).SendMessage(ScDriver.AItalk3.ScDeviceDriver.BM_CLICK, IntPtr.Zero, IntPtr.Zero);
            // Reading the button runs on the product's UI thread, so this returns once the file
            // has been written.
            while (!saveButton.IsEnabled)
            {
                // The save button stays disabled while the product is writing, so this loop ends
                // once it turns back on; it has no time limit.
                System.Threading.Thread.Sleep(10);
            }
        }
#endregion  // - #### 内部処理 ... VOICEROID2操作関係 ... ####

    }
}

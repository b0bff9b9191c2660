/*
 * Drives a running SofTalk window through Friendly UI automation. The constructor attaches to the
 * process, walks the voice combo box and registers one avatar per entry, with a CID, the slider
 * readings as effect defaults and handles to the shared text box, buttons and sliders. Play and
 * Save take the semaphore, select the voice in the combo, move the sliders to the stored values,
 * type the text, click Play or Save, and poll the Stop or Save button to learn when the product is
 * done. All voices share one window, so only one operation runs at a time and each call re-selects
 * and re-applies effects.
 */
namespace ScDriver.SofTalk
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Diagnostics;
    using Codeer.Friendly;
    using Codeer.Friendly.Windows;
    using Codeer.Friendly.Windows.Grasp;
    using Ong.Friendly.FormsStandardControls;

    /// <summary>
    /// ソフトウェアドライバ
    /// ScBaseDriverを継承する
    /// </summary>
    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        //ドライバ名
        private const string DrvName = "SofTalk.Driver@voicedriver.example";

        //ドライババージョン（ＹＹＹＹＭＭＤＤ_ＲＲＲＲ形式）
        private const string DrvVersion = "20250101/c";

        //製品名
        private const string DrvProdName = "SofTalk";

        //テキスト文字数の上限値
        private const int DrvTextMaxLength = 0;   // 0:上限なし

        //開始用CID値（ドライバ全体で一意でなければならない）
        private const int CidBase = 8000;

        //生成できる最大アバター数（次のドライバのCidBaseを越えない）
        private const int MaxAvators = 1000;

        //メインウインドウのタイトル
        private const string MainWindowTitle = @"^SofTalk";

        // The controls are found by their z-order index path from the main window. A change in the
        // product's layout moves these paths.
        private static readonly int[] VoiceTypeZIndex = { 0, 0, 2 };
        private static readonly int[] TalkTextBoxZIndex = { 0, 1, 0 };
        private static readonly int[] PlayButtonZIndex = { 0, 2, 0 };
        private static readonly int[] StopButtonZIndex = { 0, 2, 1 };
        private static readonly int[] SaveButtonZIndex = { 0, 2, 2 };
        private static readonly int[] TrackBarVolumeZIndex = { 0, 3, 1 };
        private static readonly int[] TrackBarSpeedZIndex = { 0, 3, 3 };
        private static readonly int[] TrackBarPitchZIndex = { 0, 3, 5 };

        // 保存ダイアログのファイル名欄と保存ボタン
        private static readonly int[] SaveDialogFileNameZIndex = { 0, 0, 0 };
        /// <summary>
        /// These two paths are resolved from the modal save dialog, not from the main window.
        /// </summary>
        private static readonly int[] SaveDialogOkZIndex = { 1 };

        //処理プロセス
        private System.Diagnostics.Process SofTalkProcess;

        //本体UI
        WindowControl? uiTreeTop;

        //WindowsAppFriendの保持（解放されないよう保持しておく）
        Codeer.Friendly.Windows.WindowsAppFriend? _app;

        //--- UI部品

        FormsComboBox? comboBoxVoiceType;        //声質コンボボックス

        // 排他制御のためのセマフォ
        public SemaphoreSlim Semaphore = new(1, 1);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="list">CidBaseからの相対CIDで指定したアバター名称リスト</param>
        public ScDeviceDriver(ScSpeakerDefinition[] list)
        {
            ScDrvName = DrvName;
            ScDrvVersion = DrvVersion;
            ScDrvProdName = DrvProdName;
            ScDrvTextMaxLength = DrvTextMaxLength;
            ScCidBaseIndex = CidBase;
            // Keyed by absolute CID; the values are SofTalk AvatorParam objects, so each voice
            // carries its UI handles with it.
            AvatorParams = new Dictionary<int, ScDriver.AvatorParam>();
            // Saving goes through the product's own save dialog in SaveAndWait rather than an API.
            ScDrvSaveAction = EnumScDrvSaveAction.GuiOperation;
            IsAlive = false;

            // キャラクタリストを外部から渡された場合
            if (list != null && list.Length != 0)
            {
                // The caller's offsets become absolute CIDs in these same objects, so offset 3
                // becomes 8003, and these objects are what the name matching below reads.
                AvatorFixList = list;
                foreach (var x in AvatorFixList)
                {
                    // cidを定義する（渡された定義をその場で書き換える）
                    x.FixedCid += ScCidBaseIndex;
                }
            }
            // With no list passed, whatever AvatorFixList already holds is used, or an empty array
            // when it is null, so the lookups below never see null.
            ScSpeakerDefinition[] names = AvatorFixList ?? new ScSpeakerDefinition[0];

            // Found through the AItalk3 driver's helper by window title; the result may be null,
            // and the check below handles that.
            SofTalkProcess = ScDriver.AItalk3.ScDeviceDriver.GetProductProcess(MainWindowTitle);
            try
            {
                // When no matching window is found, the driver is left with no voices.
                if (SofTalkProcess != null)
                {
                    // プロセスにアタッチ
                    _app = new WindowsAppFriend(SofTalkProcess);
                    // Every control path used below is resolved from this top-level window.
                    uiTreeTop = WindowControl.FromZTop(_app);

                    // コンボボックスを取得
                    comboBoxVoiceType = new FormsComboBox(uiTreeTop.IdentifyFromZIndex(VoiceTypeZIndex));

                    // 名称リストにない話者は CidBase+1 から空いているCIDを振る
                    int index = CidBase + 1;
                    for (int i = 0; i < comboBoxVoiceType.ItemCount; i++)
                    {
                        // コンボボックスで話者を選択（効果の初期値はこの選択で表示される値）
                        comboBoxVoiceType.EmulateChangeSelect(i);

                        var avatorParam = new AvatorParam();
                        avatorParam.AvatorIndex = i;
                        avatorParam.DisplayIndex = int.MaxValue;
                        avatorParam.AvatorName = comboBoxVoiceType.GetItemText(i);

                        // A listed name takes its listed CID and display order, and any other
                        // voice gets the next free CID. Example: the list names A at offset 1
                        // (8001) and the combo holds X, A, Y; X skips 8001 and gets 8002, A gets
                        // 8001, and Y gets 8003.
                        var def = names.FirstOrDefault(v => v.AvatorName == avatorParam.AvatorName);
                        if (def != null)
                        {
                            // If two combo entries match the same listed name, both get this CID
                            // and the second Add throws; the catch then keeps only the voices
                            // added before it.
                            avatorParam.FixedCid = def.FixedCid;
                            avatorParam.DisplayIndex = def.DisplayIndex;
                        }
                        else
                        {
                            // Cids named in the list are skipped, and the counter stays below
                            // the next driver's CidBase; a voice that finds no cid is left out.
                            while (AvatorParams.ContainsKey(index) || names.Any(v => v.FixedCid == index))
                            {
                                index++;
                            }
                            // With MaxAvators 1000 the last usable CID is 8999. Once index reaches
                            // 9000, every later unlisted voice is skipped, while listed voices are
                            // still registered.
                            if (index >= CidBase + MaxAvators)
                            {
                                continue;
                            }
                            avatorParam.FixedCid = index;
                            avatorParam.IsOutsideCidList = true;
                            // Moved past the CID just taken, so the next unlisted voice starts its
                            // search after it.
                            index++;
                        }

                        // Every voice points at the same shared text box, sliders and buttons. Only
                        // the combo selection tells voices apart.
                        avatorParam.AvatorUI = new AvatorUIParam();
                        avatorParam.AvatorUI.TalkTextBox = new FormsTextBox(uiTreeTop.IdentifyFromZIndex(TalkTextBoxZIndex));
                        avatorParam.AvatorUI.PlayButton = new FormsButton(uiTreeTop.IdentifyFromZIndex(PlayButtonZIndex));
                        avatorParam.AvatorUI.StopButton = new FormsButton(uiTreeTop.IdentifyFromZIndex(StopButtonZIndex));
                        avatorParam.AvatorUI.SaveButton = new FormsButton(uiTreeTop.IdentifyFromZIndex(SaveButtonZIndex));
                        avatorParam.AvatorUI.TrackBarVolume = new FormsTrackBar(uiTreeTop.IdentifyFromZIndex(TrackBarVolumeZIndex));
                        avatorParam.AvatorUI.TrackBarSpeed = new FormsTrackBar(uiTreeTop.IdentifyFromZIndex(TrackBarSpeedZIndex));
                        avatorParam.AvatorUI.TrackBarPitch = new FormsTrackBar(uiTreeTop.IdentifyFromZIndex(TrackBarPitchZIndex));

                        // スライダーの現在値を初期値とする
                        avatorParam.VoiceEffects_default = MakeEffects(avatorParam.AvatorUI);
                        // A second, separate table from the same slider readings, so edits to
                        // current values leave the defaults intact for ResetVoiceEffect.
                        avatorParam.VoiceEffects = MakeEffects(avatorParam.AvatorUI);
                        // 感情パラメタはない
                        avatorParam.VoiceEmotions_default = new Dictionary<string, EffectValueInfo>();
                        avatorParam.VoiceEmotions = new Dictionary<string, EffectValueInfo>();

                        // Reached only by voices that got a CID; a key that is already present
                        // throws here and ends registration.
                        AvatorParams.Add(avatorParam.FixedCid, avatorParam);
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
            if (IsAlive && !AvatorParams.ContainsKey(CidBase))
            {
                // 先頭のキャラクタを CID=CidBase に別名として登録する（テーブルは共有）
                var first = AvatorParams.First().Value as AvatorParam;
                // The alias copies whichever entry the dictionary enumerates first and shares its
                // UI handles and its effect and emotion tables, so changes made through CidBase
                // also apply to that voice.
                var alias = new AvatorParam();
                alias.FixedCid = CidBase;
                alias.AvatorIndex = first.AvatorIndex;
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
            if (Disposed)
            {
                return;
            }
            if (disposing)
            {
                AvatorParams.Clear();
                // Disposes the WindowsAppFriend through which every control handle in AvatorParams
                // was obtained.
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
            // Resolved before the semaphore is taken, so an unknown cid throws without blocking
            // and without holding the semaphore.
            int avatorIndex = ConvertAvatorIndex(cid);
            System.Diagnostics.Stopwatch sw = new();
            Semaphore.Wait();
            IsBusy = true;
            try
            {
                AvatorSelect(avatorIndex);
                ApplyEffectParameters(avatorIndex);
                ApplyEmotionParameters(avatorIndex);
                // Timing starts after selection and slider moves. It covers all of TalkAndWait,
                // including its wait for any earlier speech to end.
                sw.Start();
                TalkAndWait(avatorIndex, talkText);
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
        /// 指定されたアバターで喋る同期版（連結して１回で喋る）
        /// </summary>
        public override double Play(int cid, string[] talkTexts)
        {
            // Joined with no separator, so ["a", "b"] is spoken as "ab" in a single pass.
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
            // Resolved on the caller's thread, so an unknown cid throws here. Failures inside the
            // task are swallowed, and the release after the catch still runs.
            int avatorIndex = ConvertAvatorIndex(cid);
            Task.Run(() =>
            {
                Semaphore.Wait();
                IsBusy = true;
                try
                {
                    AvatorSelect(avatorIndex);
                    ApplyEffectParameters(avatorIndex);
                    ApplyEmotionParameters(avatorIndex);
                    TalkAndWait(avatorIndex, talkText);
                }
                catch (Exception)
                {
                    // スルー
                }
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
                SaveAndWait(avatorIndex, talkText, saveFilename);
            }
            finally
            {
                IsBusy = false;
                Semaphore.Release();
            }
            // Always 0, since a save reports no play time.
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
        }

        /// <summary>
        /// キャラクター音声エフェクトを初期値に戻す
        /// </summary>
        public override void ResetVoiceEffect(int cid)
        {
            int avatorIndex = ConvertAvatorIndex(cid);
            foreach (var item in AvatorParams[avatorIndex].VoiceEffects_default)
            {
                // Only default values are copied back, and then the sliders are moved. For the
                // alias this resets the table it shares with the first voice as well.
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
            // Only moves the combo selection; it does not take the semaphore, and it leaves the
            // sliders and text as they are.
            int avatorIndex = ConvertAvatorIndex(cid);
            AvatorSelect(avatorIndex);
        }

#region - #### 内部処理 ... SofTalk操作関係 ... ####

        /// <summary>
        /// スライダーの値から効果テーブルを作る
        /// </summary>
        private Dictionary<EnumVoiceEffect, EffectValueInfo> MakeEffects(AvatorUIParam ui)
        {
            // Reads each slider's current value and range with a fixed step of 1. It is called
            // right after a combo selection, so the readings are what the product shows for that
            // voice.
            return new Dictionary<EnumVoiceEffect, EffectValueInfo>
            {
                { EnumVoiceEffect.volume, new EffectValueInfo(ui.TrackBarVolume.Value, ui.TrackBarVolume.Minimum, ui.TrackBarVolume.Maximum, 1M) },
                { EnumVoiceEffect.speed,  new EffectValueInfo(ui.TrackBarSpeed.Value,  ui.TrackBarSpeed.Minimum,  ui.TrackBarSpeed.Maximum,  1M) },
                { EnumVoiceEffect.pitch,  new EffectValueInfo(ui.TrackBarPitch.Value,  ui.TrackBarPitch.Minimum,  ui.TrackBarPitch.Maximum,  1M) }
            };
        }

        /// <summary>
        /// コンボボックスの位置でアバター選択
        /// </summary>
        private void AvatorSelect(int avatorIndex)
        {
            // Uses the combo position stored at registration; the alias stores its original's
            // position, so both select the same entry.
            comboBoxVoiceType.EmulateChangeSelect(AvatorParams[avatorIndex].AvatorIndex);
        }

        /// <summary>
        /// 感情値を反映（SofTalkにはない）
        /// </summary>
        private void ApplyEmotionParameters(int avatorIndex)
        {
        }

        /// <summary>
        /// エフェクト値を反映
        /// </summary>
        private void ApplyEffectParameters(int avatorIndex)
        {
            // The cast gives the SofTalk AvatorParam and so the shared sliders; Convert.ToInt32
            // rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            var ui = (AvatorParams[avatorIndex] as AvatorParam).AvatorUI;
            foreach (var data in AvatorParams[avatorIndex].VoiceEffects)
            {
                switch (data.Key)
                {
                    case EnumVoiceEffect.volume:
                        ui.TrackBarVolume.EmulateChangeValue(Convert.ToInt32(data.Value.value));
                        break;
                    case EnumVoiceEffect.speed:
                        ui.TrackBarSpeed.EmulateChangeValue(Convert.ToInt32(data.Value.value));
                        break;
                    case EnumVoiceEffect.pitch:
                        ui.TrackBarPitch.EmulateChangeValue(Convert.ToInt32(data.Value.value));
                        break;
                }
            }
        }

        /// <summary>
        /// テキストを入れて再生し、喋り終わるまで待つ
        /// </summary>
        private void TalkAndWait(int avatorIndex, string talkText)
        {
            var ui = (AvatorParams[avatorIndex] as AvatorParam).AvatorUI;
            // トークプロセス待機（停止ボタンは喋っている間だけ有効）
            while (ui.StopButton.Enabled)
            {
                System.Threading.Thread.Sleep(10);
            }
            // The text is replaced only after any earlier utterance has ended, and a 10 ms pause
            // separates setting it from pressing Play.
            ui.TalkTextBox.EmulateChangeText(talkText);
            System.Threading.Thread.Sleep(10);
            // Async lets the click return without waiting for the product's handler, so the
            // polling below can watch the Stop button.
            ui.PlayButton.EmulateClick(new Async());
            // Wait for the stop button to come on (speaking has started; at most about 5 s, since
            // empty or very short text may never be seen speaking), then to go off.
            for (int wait = 0; wait < 500 && !ui.StopButton.Enabled; wait++)
            {
                System.Threading.Thread.Sleep(10);
            }
            // This loop has no time limit and runs for as long as the Stop button stays enabled.
            while (ui.StopButton.Enabled)
            {
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// テキストを入れて製品の保存ダイアログで保存し、書き終わるまで待つ
        /// </summary>
        private void SaveAndWait(int avatorIndex, string talkText, string saveFilename)
        {
            var ui = (AvatorParams[avatorIndex] as AvatorParam).AvatorUI;
            ui.TalkTextBox.EmulateChangeText(talkText);
            System.Threading.Thread.Sleep(10);
            // Clicked asynchronously because the click opens a modal dialog, and a synchronous
            // call would wait on the handler that shows it.
            ui.SaveButton.EmulateClick(new Async());
            // 保存ダイアログにファイル名を入れて保存
            WindowControl dialog = uiTreeTop.WaitForNextModal();
            // The file name is set as the window text of the dialog's name field; the save button
            // is then pressed by sending it BM_CLICK.
            dialog.IdentifyFromZIndex(SaveDialogFileNameZIndex).SetWindowText(saveFilename);
            dialog.IdentifyFromZIndex(SaveDialogOkZIndex).SendMessage(ScDriver.AItalk3.ScDeviceDriver.BM_CLICK, IntPtr.Zero, IntPtr.Zero);
            // Reading the button runs on the product's UI thread, so this returns once the file
            // has been written.
            while (!ui.SaveButton.Enabled)
            {
                System.Threading.Thread.Sleep(10);
            }
        }
#endregion  // - #### 内部処理 ... SofTalk操作関係 ... ####

    }
}

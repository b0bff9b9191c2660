/*
 * Automates the AITalk3 desktop window to speak and to save text. The constructor finds the
 * product process by its main window title, attaches to it, and steps through the voice combo box,
 * registering each voice under a cid with effect values read from the displayed text boxes. Play,
 * PlayAsync and Save take one semaphore, select the voice in the list, write its effect values
 * into the text boxes, set the text, click a button and poll the save button's enabled state until
 * the product finishes. Every voice points at the same UI controls, so the list selection is the
 * only thing that tells voices apart in the window. Products with the same layout reuse all of
 * this through the protected constructor and the virtual ScanAvators.
 */
namespace ScDriver.AItalk3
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
    /// ScBaseDriverを継承する。同じ画面構成の製品（AITalk3 関西風、VOICEROID+ EX）は
    /// このクラスを継承して定数（ドライバ名・CidBase・ウインドウタイトル）を渡す。
    /// </summary>
    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        //ドライバ名
        private const string DrvName = "AITalk3.Driver@voicedriver.example";

        //ドライババージョン（ＹＹＹＹＭＭＤＤ_ＲＲＲＲ形式）
        private const string DrvVersion = "20250101/c";

        //製品名
        private const string DrvProdName = "AITalk3";

        //テキスト文字数の上限値
        private const int DrvTextMaxLength = 0;   // 0:上限なし

        //開始用CID値（ドライバ全体で一意でなければならない）
        private const int CidBase = 6000;

        //生成できる最大アバター数（次のドライバのCidBaseを越えない）
        private const int MaxAvators = 500;

        //メインウインドウのタイトル（AITalk3 関西風のウインドウは除く）
        private const string MainWindowTitle = @"^AITalk3(?! Kansai)";

        // The controls are found by their z-order index path from the main window. A change in the
        // product's layout moves these paths.
        private static readonly int[] UserListZIndex = { 0, 0, 1, 0 };
        private static readonly int[] TalkTextBoxZIndex = { 0, 1, 0 };
        private static readonly int[] PlayButtonZIndex = { 0, 1, 3 };
        private static readonly int[] SaveButtonZIndex = { 0, 1, 4 };
        private static readonly int[] VolumeTextZIndex = { 0, 2, 1 };
        private static readonly int[] SpeedTextZIndex = { 0, 2, 3 };
        private static readonly int[] PitchTextZIndex = { 0, 2, 5 };
        private static readonly int[] IntonationTextZIndex = { 0, 2, 7 };

        // 保存ダイアログのファイル名欄と保存ボタン
        private static readonly int[] SaveDialogFileNameZIndex = { 0, 0, 0 };
        /// <summary>
        /// Both dialog paths are resolved from the modal save dialog, not from the main window.
        /// </summary>
        private static readonly int[] SaveDialogOkZIndex = { 1 };

        // ボタンを押すウインドウメッセージ（BM_CLICK）
        internal const int BM_CLICK = 0x00F5;

        //処理プロセス
        private System.Diagnostics.Process ProductProcess;

        //本体UI
        WindowControl? uiTreeTop;

        //WindowsAppFriendの保持（解放されないよう保持しておく）
        Codeer.Friendly.Windows.WindowsAppFriend? _app;

        //--- UI部品

        FormsComboBox? userList;                 //ボイス一覧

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
            ScDrvName = drvName;
            ScDrvVersion = drvVersion;
            ScDrvProdName = drvProdName;
            ScDrvTextMaxLength = DrvTextMaxLength;
            ScCidBaseIndex = cidBase;
            // The dictionary is created before ScanAvators runs, because AddAvator both adds to it
            // and checks it for cids already taken.
            AvatorParams = new Dictionary<int, ScDriver.AvatorParam>();
            // Saving drives the product's own save dialog through SaveAndWait rather than an API
            // call.
            ScDrvSaveAction = EnumScDrvSaveAction.GuiOperation;
            IsAlive = false;

            // キャラクタリストを外部から渡された場合
            if (list != null && list.Length != 0)
            {
                // The definitions hold offsets from CidBase until the loop below makes them
                // absolute, e.g. offset 5 becomes 6005 here and 6505 in the Kansai driver.
                AvatorFixList = list;
                foreach (var x in AvatorFixList)
                {
                    // cidを定義する（渡された定義をその場で書き換える）
                    x.FixedCid += ScCidBaseIndex;
                }
            }
            // With no list the lookup table is empty, so every voice falls through to a generated
            // cid in AddAvator.
            ScSpeakerDefinition[] names = AvatorFixList ?? new ScSpeakerDefinition[0];

            // AddAvator registers each voice as it goes, so a failure part-way through keeps the
            // voices already added and IsAlive can still come out true.
            try
            {
                // ScanAvators is virtual and runs from this constructor, so a derived override
                // runs before the derived class's own constructor body.
                ScanAvators(names, cidBase, maxAvators, mainWindowTitle);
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
                // The alias shares the first voice's UI handles and effect dictionaries by
                // reference, so effect changes made through CidBase also change that voice, and
                // the reverse; "first" means first in the dictionary's enumeration.
                var alias = new AvatorParam();
                alias.FixedCid = cidBase;
                // Copying both indexes makes AvatorSelect pick the same list entry for the alias
                // as for the source voice.
                alias.AvatorIndex = first.AvatorIndex;
                alias.IndexOfUserList = first.IndexOfUserList;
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
        /// 製品のウインドウを探してボイスを登録する（AITalk3 はボイス一覧の1項目が1ボイス）
        /// </summary>
        protected virtual void ScanAvators(ScSpeakerDefinition[] names, int cidBase, int maxAvators, string mainWindowTitle)
        {
            // The lookup retries up to three times, so a missing product delays construction by
            // about a second.
            ProductProcess = GetProductProcess(mainWindowTitle);
            // When no matching window is found, the driver is left with no voices.
            if (ProductProcess != null)
            {
                // プロセスにアタッチ
                _app = new WindowsAppFriend(ProductProcess);
                // All z-index paths below start from this top window.
                uiTreeTop = WindowControl.FromZTop(_app);

                // ボイス一覧を取得
                userList = new FormsComboBox(uiTreeTop.IdentifyFromZIndex(UserListZIndex));
                // An empty list registers nothing, which leaves IsAlive false.
                for (int i = 0; i < userList.ItemCount; i++)
                {
                    // ボイスを選択（効果の初期値はこの選択で表示される値）
                    userList.EmulateChangeSelect(i);
                    // AddAvator may return without registering when no cid is left. A duplicate
                    // cid makes it throw, and the constructor's catch then ends the scan.
                    AddAvator(names, cidBase, maxAvators, i, userList.GetItemText(i), uiTreeTop);
                }
            }
        }

        /// <summary>
        /// ウインドウの部品を持つボイスを1体登録する
        /// </summary>
        /// <param name="indexOfUserList">ボイス一覧での位置</param>
        /// <param name="window">ボイスを操作するメインウインドウ</param>
        protected void AddAvator(ScSpeakerDefinition[] names, int cidBase, int maxAvators, int indexOfUserList, string avatorName, WindowControl window)
        {
            var avatorParam = new AvatorParam();
            // AvatorIndex and IndexOfUserList both hold the list position, e.g. the third list
            // item gets 2.
            avatorParam.AvatorIndex = indexOfUserList;
            avatorParam.IndexOfUserList = indexOfUserList;
            // int.MaxValue stays as the display index for a voice with no entry in the names
            // table.
            avatorParam.DisplayIndex = int.MaxValue;
            avatorParam.AvatorName = avatorName;

            // Names must match exactly, and when the table repeats a name the first entry wins.
            var def = names.FirstOrDefault(v => v.AvatorName == avatorParam.AvatorName);
            if (def != null)
            {
                // FixedCid was already made absolute in the constructor, so it is used as is.
                avatorParam.FixedCid = def.FixedCid;
                avatorParam.DisplayIndex = def.DisplayIndex;
            }
            else
            {
                // 名称リストにない話者は CidBase+1 から空いているCIDを振る。Cids named in the list
                // are skipped, and the counter stays below the next driver's CidBase; a voice that
                // finds no cid is left out.
                int index = cidBase + 1;
                // Example with CidBase 6000, table cids 6001 and 6002, and nothing generated yet:
                // 6001 and 6002 are skipped and the voice gets 6003.
                while (AvatorParams.ContainsKey(index) || names.Any(v => v.FixedCid == index))
                {
                    index++;
                }
                // With CidBase 6000 and 500 avatars the last usable cid is 6499; reaching 6500
                // drops the voice.
                if (index >= cidBase + maxAvators)
                {
                    return;
                }
                avatorParam.FixedCid = index;
                // Only generated cids are marked as outside the list.
                avatorParam.IsOutsideCidList = true;
            }

            // In AITalk3 every voice points at the same shared text boxes and buttons and only the
            // list selection tells voices apart; a product with a window per voice passes each
            // voice its own window.
            avatorParam.AvatorUI = new AvatorUIParam();
            avatorParam.AvatorUI.MainWindow = window;
            // TalkTextBox is kept as a plain WindowControl and is filled with SetWindowText in
            // TalkAndWait and SaveAndWait.
            avatorParam.AvatorUI.TalkTextBox = window.IdentifyFromZIndex(TalkTextBoxZIndex);
            avatorParam.AvatorUI.PlayButton = new FormsButton(window.IdentifyFromZIndex(PlayButtonZIndex));
            avatorParam.AvatorUI.SaveButton = new FormsButton(window.IdentifyFromZIndex(SaveButtonZIndex));
            avatorParam.AvatorUI.VolumeText = new FormsTextBox(window.IdentifyFromZIndex(VolumeTextZIndex));
            avatorParam.AvatorUI.SpeedText = new FormsTextBox(window.IdentifyFromZIndex(SpeedTextZIndex));
            avatorParam.AvatorUI.PitchText = new FormsTextBox(window.IdentifyFromZIndex(PitchTextZIndex));
            avatorParam.AvatorUI.IntonationText = new FormsTextBox(window.IdentifyFromZIndex(IntonationTextZIndex));

            // 表示されている値を初期値とする（範囲は製品の入力範囲）
            avatorParam.VoiceEffects_default = MakeEffects(avatorParam.AvatorUI);
            // The second MakeEffects call builds a separate dictionary, so later edits to
            // VoiceEffects leave the defaults intact for ResetVoiceEffect.
            avatorParam.VoiceEffects = MakeEffects(avatorParam.AvatorUI);
            // 感情パラメタはない
            avatorParam.VoiceEmotions_default = new Dictionary<string, EffectValueInfo>();
            // With empty emotion tables, ResetVoiceEmotion and ApplyEmotionParameters do nothing
            // for AITalk3.
            avatorParam.VoiceEmotions = new Dictionary<string, EffectValueInfo>();

            // Add throws on a duplicate cid, e.g. when the product lists the same voice name twice
            // and both match one table entry. The exception leaves ScanAvators, and the
            // constructor's catch ends the scan.
            AvatorParams.Add(avatorParam.FixedCid, avatorParam);
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        public override void Dispose(bool disposing)
        {
            // Repeated calls return here, so the attachment is released only once.
            if (Disposed)
            {
                return;
            }
            if (disposing)
            {
                AvatorParams.Clear();
                // Disposing the WindowsAppFriend ends the attachment to the product process.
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
        /// 製品のプロセス取得
        /// </summary>
        /// <returns>製品のプロセス（見つからなければnull）</returns>
        /// <remarks>SofTalk と VOICEROID2 のドライバもこれで探す</remarks>
        internal static System.Diagnostics.Process GetProductProcess(string mainWindowTitle)
        {
            // When several windows match, the process returned is whichever the scan listed first.
            return GetProductProcesses(mainWindowTitle).FirstOrDefault();
        }

        /// <summary>
        /// メインウインドウのタイトルが合う製品のプロセスを全て取得
        /// </summary>
        /// <returns>製品のプロセス（見つからなければ空）</returns>
        internal static System.Diagnostics.Process[] GetProductProcesses(string mainWindowTitle)
        {
            const int maxRetries = 3;
            const int retryInterval = 500;
            // The array starts empty, so a product that is never found yields an empty array, not
            // null.
            Process[] productProcesses = new Process[0];

            // Up to 3 scans are made with 500 ms between them.
            for (int retry = 0; retry < maxRetries; retry++)
            {
                // Processes without a main window are skipped (their title may be null).
                productProcesses = Process.GetProcesses()
                    .Where(proc => proc.MainWindowHandle != IntPtr.Zero &&
                        System.Text.RegularExpressions.Regex.IsMatch(proc.MainWindowTitle, mainWindowTitle))
                    .ToArray();

                if (productProcesses.Length != 0)
                {
                    break;
                }

                // No sleep follows the last try, so a miss costs two 500 ms waits plus three
                // scans.
                if (retry < maxRetries - 1)
                {
                    // 500mSec待機
                    System.Threading.Thread.Sleep(retryInterval);
                }
            }

            return productProcesses;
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
            // The converted value is the AvatorParams key that every helper below uses.
            int avatorIndex = ConvertAvatorIndex(cid);
            System.Diagnostics.Stopwatch sw = new();
            // This waits for any PlayAsync or Save in progress, since all of them drive the same
            // window.
            Semaphore.Wait();
            IsBusy = true;
            try
            {
                // Selection must come first: the effect boxes are shared and selecting a voice can
                // change what they show, so effects are written after it.
                AvatorSelect(avatorIndex);
                ApplyEffectParameters(avatorIndex);
                ApplyEmotionParameters(avatorIndex);
                // Timing starts after setup, so the result covers setting the text, clicking and
                // waiting for speech to end.
                sw.Start();
                TalkAndWait(avatorIndex, talkText);
            }
            finally
            {
                sw.Stop();
                IsBusy = false;
                // The semaphore is released in finally, so a UI failure doesn't leave later calls
                // blocked.
                Semaphore.Release();
            }
            // ElapsedMilliseconds counts whole milliseconds, and it is widened to double here.
            return sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// 指定されたアバターで喋る同期版（連結して１回で喋る）
        /// </summary>
        public override double Play(int cid, string[] talkTexts)
        {
            // The texts are joined with no separator, e.g. "こんにちは" and "。" become "こんにちは。".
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
            // The cid is converted on the caller's thread before the task is queued.
            int avatorIndex = ConvertAvatorIndex(cid);
            Task.Run(() =>
            {
                // Queued tasks take the semaphore in no guaranteed order, so two quick calls may
                // speak in either order.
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
                // Because the catch takes every Exception, these lines are still reached after a
                // failure and the semaphore is released.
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
            // The result is always zero; failures in the UI steps reach the caller.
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
            // Only the values are copied back; ranges and steps stay as they are.
            foreach (var item in AvatorParams[avatorIndex].VoiceEffects_default)
            {
                AvatorParams[avatorIndex].VoiceEffects[item.Key].value = item.Value.value;
            }
            // The restored values go straight into the shared text boxes; Play and Save write them
            // again before use in any case.
            ApplyEffectParameters(avatorIndex);
        }

        /// <summary>
        /// メインで使うアバターを変更する
        /// </summary>
        /// <param name="cid"></param>
        public override void SetAvator(int cid)
        {
            int avatorIndex = ConvertAvatorIndex(cid);
            // Only the list selection changes; effects are written on the next Play or Save.
            AvatorSelect(avatorIndex);
        }

#region - #### 内部処理 ... AITalk3操作関係 ... ####

        /// <summary>
        /// 表示中のエフェクト値から効果テーブルを作る
        /// </summary>
        private Dictionary<EnumVoiceEffect, EffectValueInfo> MakeEffects(AvatorUIParam ui)
        {
            // Values are parsed from the displayed text with decimal.Parse, so text that isn't a
            // number throws out of AddAvator. For example, a volume box showing 1.00 gives 1.00
            // with a range of 0.00 to 2.00.
            return new Dictionary<EnumVoiceEffect, EffectValueInfo>
            {
                { EnumVoiceEffect.volume,     new EffectValueInfo(decimal.Parse(ui.VolumeText.Text),     0.00M, 2.00M, 0.01M) },
                { EnumVoiceEffect.speed,      new EffectValueInfo(decimal.Parse(ui.SpeedText.Text),      0.50M, 4.00M, 0.01M) },
                { EnumVoiceEffect.pitch,      new EffectValueInfo(decimal.Parse(ui.PitchText.Text),      0.50M, 2.00M, 0.01M) },
                { EnumVoiceEffect.intonation, new EffectValueInfo(decimal.Parse(ui.IntonationText.Text), 0.00M, 2.00M, 0.01M) }
            };
        }

        /// <summary>
        /// ボイス一覧の位置でアバター選択
        /// </summary>
        private void AvatorSelect(int avatorIndex)
        {
            // ボイスごとにウインドウがある製品にはボイス一覧がない
            userList?.EmulateChangeSelect((AvatorParams[avatorIndex] as AvatorParam).IndexOfUserList);
        }

        /// <summary>
        /// 感情値を反映（AITalk3にはない）
        /// </summary>
        private void ApplyEmotionParameters(int avatorIndex)
        {
        }

        /// <summary>
        /// エフェクト値を反映
        /// </summary>
        private void ApplyEffectParameters(int avatorIndex)
        {
            // The boxes are shared by every voice, so this overwrites whatever the last voice set.
            var ui = (AvatorParams[avatorIndex] as AvatorParam).AvatorUI;
            foreach (var data in AvatorParams[avatorIndex].VoiceEffects)
            {
                // Values are written with two decimals, e.g. 1.234 becomes "1.23" and 1 becomes
                // "1.00".
                string text = data.Value.value.ToString("0.00");
                // Keys other than these four are ignored; MakeEffects creates only these four.
                switch (data.Key)
                {
                    case EnumVoiceEffect.volume:
                        ui.VolumeText.EmulateChangeText(text);
                        break;
                    case EnumVoiceEffect.speed:
                        ui.SpeedText.EmulateChangeText(text);
                        break;
                    case EnumVoiceEffect.pitch:
                        ui.PitchText.EmulateChangeText(text);
                        break;
                    case EnumVoiceEffect.intonation:
                        ui.IntonationText.EmulateChangeText(text);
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
            // SetWindowText replaces the whole text box content, so text from an earlier call is
            // not kept.
            ui.TalkTextBox.SetWindowText(talkText);
            System.Threading.Thread.Sleep(10);
            // Async makes the click return without waiting for the product's handler, so the loops
            // below can watch the button state while the product speaks.
            ui.PlayButton.EmulateClick(new Async());
            // The save button is disabled while the product speaks: wait (at most about 5 s, since
            // empty or very short text may never be seen speaking) for it to go off, then for it
            // to come back.
            for (int wait = 0; wait < 500 && ui.SaveButton.Enabled; wait++)
            {
                System.Threading.Thread.Sleep(10);
            }
            // This wait has no time limit; the call returns only once the button is enabled again.
            while (!ui.SaveButton.Enabled)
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
            ui.TalkTextBox.SetWindowText(talkText);
            System.Threading.Thread.Sleep(10);
            // The click is asynchronous because it opens a modal dialog, which would otherwise
            // block until it closed.
            ui.SaveButton.EmulateClick(new Async());
            // 保存ダイアログにファイル名を入れて保存
            WindowControl dialog = ui.MainWindow.WaitForNextModal();
            // The file name goes into the dialog's name field exactly as it was given.
            dialog.IdentifyFromZIndex(SaveDialogFileNameZIndex).SetWindowText(saveFilename);
            // BM_CLICK is sent straight to the dialog's save button handle.
            dialog.IdentifyFromZIndex(SaveDialogOkZIndex).SendMessage(BM_CLICK, IntPtr.Zero, IntPtr.Zero);
            // Reading the button runs on the product's UI thread, so this returns once the file
            // has been written.
            while (!ui.SaveButton.Enabled)
            {
                System.Threading.Thread.Sleep(10);
            }
        }
#endregion  // - #### 内部処理 ... AITalk3操作関係 ... ####

    }
}

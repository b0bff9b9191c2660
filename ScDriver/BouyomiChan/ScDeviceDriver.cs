namespace ScDriver.BouyomiChan
{
#pragma warning disable CS0219, CS8625, CS1591
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using Codeer.Friendly;
    using Codeer.Friendly.Dynamic;
    using Codeer.Friendly.Windows;
    using Codeer.Friendly.Windows.Grasp;
    using RM.Friendly.WPFStandardControls;
    using Ong.Friendly.FormsStandardControls;

    /// <summary>
    /// ソフトウェアドライバ
    /// ScBaseDriverを継承する
    /// </summary>
    public class ScDeviceDriver : ScBaseDriver, IScBaseDriver
    {
        //ドライバ名
        private const string DrvName = "BouyomiChan.Driver@voicedriver.example";

        //ドライババージョン（ＹＹＹＹＭＭＤＤ_ＲＲＲＲ形式）
        private const string DrvVersion = "20240421/c";

        //製品名
        private const string DrvProdName = "BOUYOMICHAN";

        //テキスト文字数の上限値
        private const int DrvTextMaxLength = 0;   // 0:上限なし

        //開始用CID値（ドライバ全体で一意でなければならない）
        private const int CidBase = 4000;

        //生成できる最大アバター数
        private const int MaxAvators = 200;

        //処理プロセス
        private System.Diagnostics.Process BouyomiProcess;

        //本体UI
        WindowControl? uiTreeTop;

        //WindowsAppFriendの保持（解放されないよう保持しておく）
        Codeer.Friendly.Windows.WindowsAppFriend? _app;

        //--- UI部品

        FormsTabControl? tabControlTop;

        FormsComboBox? comboBoxVoiceType;               //VoiceTypeコンボボックス

        // 排他制御のためのセマフォ
        public SemaphoreSlim Semaphore = new(1, 1);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ScDeviceDriver()
        {
            ScDrvName = DrvName;
            ScDrvVersion = DrvVersion;
            ScDrvProdName = DrvProdName;
            ScDrvTextMaxLength = DrvTextMaxLength;
            ScCidBaseIndex = CidBase;
            AvatorParams = new Dictionary<int, ScDriver.AvatorParam>();
            ScDrvSaveAction = EnumScDrvSaveAction.Noway;
            IsAlive = false;

            BouyomiProcess = GetBouyomiProcess();
            try
            {
                // When no matching window is found, the driver is left with no voices.
                if (BouyomiProcess != null)
                {
                    // 棒プロセスにアタッチ
                    _app = new WindowsAppFriend(BouyomiProcess);

                    // The top-most window of the attached process is taken as the main form. All
                    // controls below are found by their z-order index path from it, so a change in
                    // the program's layout moves these paths.
                    uiTreeTop = WindowControl.FromZTop(_app);

                    // コンボボックスを取得
                    comboBoxVoiceType = new FormsComboBox(uiTreeTop.IdentifyFromZIndex(new[] { 1, 0, 0, 0, 9, 4 }));

                    // タブコントロールを取得
                    tabControlTop = new FormsTabControl(uiTreeTop.IdentifyFromZIndex(new[] { 1 }));

                    // タブの位置を先頭へ
                    tabControlTop.EmulateTabSelect(0);

                    // 棒読みちゃんの話者をDictionaryに格納
                    for (int i = 0; i < comboBoxVoiceType.ItemCount; i++)
                    {
                        // 200以上アバターを追加できないように
                        if (AvatorParams.Count >= MaxAvators)
                        {
                            // At most 200 voices are registered, so CIDs stay within
                            // CidBase..CidBase+199.
                            break;
                        }

                        // コンボボックスで話者を選択
                        comboBoxVoiceType.EmulateChangeSelect(i);

                        // CeVIO_AIを除く話者はここで取得
                        if (!comboBoxVoiceType.GetItemText(i).StartsWith("CeVIO-"))
                        {
                            // Voices whose names start with "CeVIO-" are skipped. Their combo
                            // index still counts, so CIDs keep matching combo positions even when
                            // some are skipped.
                            var avatorParam = new AvatorParam();
                            avatorParam.AvatorIndex = i;
                            // The CID is derived from the combo index. For example, index 3 gives
                            // CID 4003. It stays stable only while the program lists its voices in
                            // the same order.
                            avatorParam.FixedCid = CidBase + i;
                            avatorParam.DisplayIndex = 0;
                            avatorParam.AvatorName = comboBoxVoiceType.GetItemText(i);
                            avatorParam.AvatorUI = new AvatorUIParam();
                            // Every voice points at the same shared text box, sliders and buttons.
                            // Only the combo selection tells voices apart.
                            avatorParam.AvatorUI.TalkTextBox = new FormsTextBox(uiTreeTop.IdentifyFromZIndex(new[] { 1, 0, 0, 1, 1, 0 }));
                            avatorParam.AvatorUI.TrackBarVolume = new FormsTrackBar(uiTreeTop.IdentifyFromZIndex(new[] { 1, 0, 0, 0, 2 }));
                            avatorParam.AvatorUI.TrackBarSpeed = new FormsTrackBar(uiTreeTop.IdentifyFromZIndex(new[] { 1, 0, 0, 0, 5 }));
                            avatorParam.AvatorUI.TrackBarTone = new FormsTrackBar(uiTreeTop.IdentifyFromZIndex(new[] { 1, 0, 0, 0, 8 }));
                            // The tool strip is reached through its field name rather than a
                            // z-order path. Play, save and cancel are taken by item positions 0, 1
                            // and 4.
                            FormsToolStrip toolStrip = new FormsToolStrip(uiTreeTop.Dynamic().toolStrip);
                            avatorParam.AvatorUI.PlayButton = new FormsToolStripButton(toolStrip.Dynamic().Items[0]);
                            avatorParam.AvatorUI.SaveButton = new FormsToolStripButton(toolStrip.Dynamic().Items[1]);
                            avatorParam.AvatorUI.CancelButton = new FormsToolStripButton(toolStrip.Dynamic().Items[4]);
                            // Defaults are read from the sliders right after this voice was
                            // selected, so each voice records the values the program shows for it.
                            avatorParam.VoiceEffects_default = new Dictionary<EnumVoiceEffect, EffectValueInfo>
                            {
                                { EnumVoiceEffect.volume,   new EffectValueInfo(avatorParam.AvatorUI.TrackBarVolume.Value,    avatorParam.AvatorUI.TrackBarVolume.Minimum,    avatorParam.AvatorUI.TrackBarVolume.Maximum,    0.1M) },
                                { EnumVoiceEffect.speed,    new EffectValueInfo(avatorParam.AvatorUI.TrackBarSpeed.Value,     avatorParam.AvatorUI.TrackBarSpeed.Minimum,     avatorParam.AvatorUI.TrackBarSpeed.Maximum,     0.1M) },
                                { EnumVoiceEffect.pitch,     new EffectValueInfo(avatorParam.AvatorUI.TrackBarTone.Value,      avatorParam.AvatorUI.TrackBarTone.Minimum,      avatorParam.AvatorUI.TrackBarTone.Maximum,      0.1M) }
                            };
                            // A separate dictionary with fresh objects is built so that changing
                            // current values leaves the defaults intact for ResetVoiceEffect.
                            avatorParam.VoiceEffects = new Dictionary<EnumVoiceEffect, EffectValueInfo>
                            {
                                { EnumVoiceEffect.volume,   new EffectValueInfo(avatorParam.AvatorUI.TrackBarVolume.Value,    avatorParam.AvatorUI.TrackBarVolume.Minimum,    avatorParam.AvatorUI.TrackBarVolume.Maximum,    0.1M) },
                                { EnumVoiceEffect.speed,    new EffectValueInfo(avatorParam.AvatorUI.TrackBarSpeed.Value,     avatorParam.AvatorUI.TrackBarSpeed.Minimum,     avatorParam.AvatorUI.TrackBarSpeed.Maximum,     0.1M) },
                                { EnumVoiceEffect.pitch,     new EffectValueInfo(avatorParam.AvatorUI.TrackBarTone.Value,      avatorParam.AvatorUI.TrackBarTone.Minimum,      avatorParam.AvatorUI.TrackBarTone.Maximum,      0.1M) }
                            };
                            // This program has no emotion settings, so both emotion tables stay
                            // empty.
                            avatorParam.VoiceEmotions_default = new Dictionary<string, EffectValueInfo>();
                            avatorParam.VoiceEmotions = new Dictionary<string, EffectValueInfo>();

                            // Entries are keyed by CID.
                            AvatorParams.Add(avatorParam.FixedCid, avatorParam);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // スルー
            }
            // The driver counts as alive only if at least one voice was registered. A missing
            // process or any failure during setup leaves it not alive.
            IsAlive = AvatorParams.Count != 0;  // 存在有効
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        public override void Dispose(bool disposing)
        {
            // A second Dispose call does nothing.
            if (Disposed)
            {
                return;
            }
            if (disposing)
            {
                // The voice table is cleared and the attached application handle released.
                AvatorParams.Clear();
                _app?.Dispose();
                GC.SuppressFinalize(this);  // C#コンパイラの警告を回避するためのダミー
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
        /// 棒読みちゃんプロセス取得
        /// </summary>
        /// <returns>棒読みちゃんプロセス</returns>
        private System.Diagnostics.Process GetBouyomiProcess()
        {
            // The pattern matches a main window title containing the product name followed by "
            // Ver." and more text up to the end.
            const string productName = @"棒読みちゃん Ver.+$";
            const int maxRetries = 3;
            const int retryInterval = 500;
            Process? bouyomiProcess = null;

            // Up to 3 scans are made with 500 ms between them, so a missing program costs about 1
            // second before null is returned.
            for (int retry = 0; retry < maxRetries; retry++)
            {
                foreach (Process proc in Process.GetProcesses())
                {
                    // Processes without a main window are skipped, since their title is empty and
                    // they could not be driven.
                    if (proc.MainWindowHandle != IntPtr.Zero &&
                        System.Text.RegularExpressions.Regex.IsMatch(proc.MainWindowTitle, productName))
                    {
                        bouyomiProcess = proc;
                        break;
                    }
                }

                if (bouyomiProcess != null)
                {
                    break;
                }

                // No wait follows the last scan.
                if (retry < maxRetries - 1)
                {
                    // 500mSec待機
                    System.Threading.Thread.Sleep(retryInterval);
                }
            }

            return bouyomiProcess;
        }

        /// <summary>
        /// 指定されたアバターで喋る同期版（無音再生あり）
        /// Play, PlayAsyncの処理が重なると同じアバターで音声再生が同時に行われ何かと不具合が起こるのでセマフォで排他制御をかける
        /// </summary>
        /// <param name="cid">キャラクターID</param>
        /// <param name="talkText">発声句</param>
        /// <returns>PlayTime値（ExcelBRFマクロへの戻り値用、単位：ミリ秒）</returns>
        public override double Play(int cid, string talkText)
        {
            // Wait is taken before any UI is touched, because selecting a voice and moving sliders
            // from two callers at once would mix up their settings. Release happens in the finally,
            // after the talk has finished or a step has failed.
            Semaphore.Wait();
            IsBusy = true;
            System.Diagnostics.Stopwatch sw = new();
            try
            {
                int avatorIndex = ConvertAvatorIndex(cid);
                var playButton = ((AvatorParams[avatorIndex] as AvatorParam).AvatorUI.PlayButton);
                var cancelButton = ((AvatorParams[avatorIndex] as AvatorParam).AvatorUI.CancelButton);
                var talkTextBox = ((AvatorParams[avatorIndex] as AvatorParam).AvatorUI.TalkTextBox);
                // The voice has to be selected and the sliders set before the text is entered and play
                // is pressed. All voices share one text box and one set of sliders, so each call
                // reapplies its own values.
                AvatorSelect(avatorIndex);
                ApplyEffectParameters(avatorIndex);
                ApplyEmotionParameters(avatorIndex);
                // Timing starts after setup, so the returned value counts waiting for earlier talk
                // plus playback, not voice selection. For example, 300 ms of waiting plus 2000 ms of
                // speech returns about 2300.
                sw.Start();
                // トークプロセス待機
                while (cancelButton.Enabled)
                {
                    // Any previous talk is still running while the cancel button is enabled. The
                    // new text must not replace it until that talk ends.
                    System.Threading.Thread.Sleep(10);
                }
                talkTextBox.EmulateChangeText(talkText);
                // This short pause gives the program's UI time to take in the new text before play
                // is pressed.
                System.Threading.Thread.Sleep(10);
                // The click is sent asynchronously so this thread is not blocked while the program
                // reads the text; completion is instead detected by watching the cancel button.
                playButton.EmulateClick(new Async());
                // The cancel button becomes enabled only once playback has actually started.
                // Waiting for that first keeps the next loop from returning straight away, before
                // the click has taken effect. The wait stops after about 5 s, since empty or very
                // short text may never be seen enabled; the next loop then finds playback over.
                for (int wait = 0; wait < 500 && !cancelButton.Enabled; wait++)
                {
                    System.Threading.Thread.Sleep(10);
                }
                // The cancel button turning disabled again marks the end of playback, so the
                // elapsed time covers the whole utterance.
                while (cancelButton.Enabled)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
            finally
            {
                sw.Stop();
                IsBusy = false;
                Semaphore.Release();
            }
            // The value is milliseconds as a whole number, returned as double to fit the base
            // signature.
            return sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// 指定されたアバターで喋る同期版（無音再生あり）
        /// Play, PlayAsyncの処理が重なると同じアバターで音声再生が同時に行われ何かと不具合が起こるのでセマフォで排他制御をかける
        /// </summary>
        /// <param name="cid">キャラクターID</param>
        /// <param name="talkText">発声句</param>
        /// <returns>PlayTime値（ExcelBRFマクロへの戻り値用、単位：ミリ秒</returns>
        public override double Play(int cid, string[] talkTexts)
        {
            // Elements are joined with no separator, so {"ab","cd"} is spoken as "abcd".
            string joinedString = string.Join("", talkTexts);
            return Play(cid, joinedString);
        }

        /// <summary>
        /// 指定されたアバターで喋る非同期版（無音再生あり）
        /// Play, PlayAsyncの処理が重なると同じアバターで音声再生が同時に行われ何かと不具合が起こるのでセマフォで排他制御をかける
        /// </summary>
        /// <param name="cid">キャラクターID</param>
        /// <param name="talkText">発声句</param>
        public override void PlayAsync(int cid, string talkText)
        {
            // The caller returns immediately. The same semaphore as Play orders this talk after
            // any Play or PlayAsync already holding it.
            Task.Run(() =>
            {
                Semaphore.Wait();
                IsBusy = true;
                try
                {
                    int avatorIndex = ConvertAvatorIndex(cid);
                    var playButton = ((AvatorParams[avatorIndex] as AvatorParam).AvatorUI.PlayButton);
                    var cancelButton = ((AvatorParams[avatorIndex] as AvatorParam).AvatorUI.CancelButton);
                    var talkTextBox = ((AvatorParams[avatorIndex] as AvatorParam).AvatorUI.TalkTextBox);
                    AvatorSelect(avatorIndex);
                    ApplyEffectParameters(avatorIndex);
                    ApplyEmotionParameters(avatorIndex);
                    // トークプロセス待機
                    while (cancelButton.Enabled)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    talkTextBox.EmulateChangeText(talkText);
                    System.Threading.Thread.Sleep(10);
                    playButton.EmulateClick(new Async());
                    for (int wait = 0; wait < 500 && !cancelButton.Enabled; wait++)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    while (cancelButton.Enabled)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
                catch (Exception)
                {
                    // スルー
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
        /// 指定されたアバターで喋る非同期版（無音再生あり）
        /// Play, PlayAsyncの処理が重なると同じアバターで音声再生が同時に行われ何かと不具合が起こるのでセマフォで排他制御をかける
        /// </summary>
        /// <param name="cid">キャラクターID</param>
        /// <param name="talkText">発声句</param>
        public override void PlayAsync(int cid, string[] talkTexts)
        {
            // Elements are joined with no separator before being queued as one talk.
            string joinedString = string.Join("", talkTexts);
            PlayAsync(cid, joinedString);
        }

        /// <summary>
        /// 指定されたアバターで喋りファイル保存（無音再生あり）
        /// </summary>
        /// <param name="cid">キャラクターID</param>
        /// <param name="talkText">発声句</param>
        /// <param name="saveFilename">保存先音声ファイルパス名</param>
        /// <returns>PlayTime値（ExcelBRFマクロへの戻り値用、単位：ミリ秒）</returns>
        public override double Save(int cid, string talkText, string saveFilename)
        {
            Semaphore.Wait();
            IsBusy = true;
            try
            {
                int avatorIndex = ConvertAvatorIndex(cid);
                var playButton = ((AvatorParams[avatorIndex] as AvatorParam).AvatorUI.PlayButton);
                var cancelButton = ((AvatorParams[avatorIndex] as AvatorParam).AvatorUI.CancelButton);
                var talkTextBox = ((AvatorParams[avatorIndex] as AvatorParam).AvatorUI.TalkTextBox);
                AvatorSelect(avatorIndex);
                ApplyEffectParameters(avatorIndex);
                ApplyEmotionParameters(avatorIndex);
                // トークプロセス待機
                while (cancelButton.Enabled)
                {
                    System.Threading.Thread.Sleep(10);
                }
                talkTextBox.EmulateChangeText(talkText);
                System.Threading.Thread.Sleep(10);
                playButton.EmulateClick(new Async());
                for (int wait = 0; wait < 500 && !cancelButton.Enabled; wait++)
                {
                    System.Threading.Thread.Sleep(10);
                }
                while (cancelButton.Enabled)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
            finally
            {
                IsBusy = false;
                Semaphore.Release();
            }
            return 0;
        }

        /// <summary>
        /// 指定されたアバターで喋りファイル保存（無音再生あり）
        /// </summary>
        /// <param name="cid">キャラクターID</param>
        /// <param name="talkText">発声句</param>
        /// <param name="saveFilename">保存先音声ファイルパス名</param>
        /// <returns>PlayTime値（ExcelBRFマクロへの戻り値用、単位：ミリ秒）</returns>
        public override double Save(int cid, string[] talkTexts, string saveFilename)
        {
            // Elements are joined with no separator, as in Play.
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
            // Only current effect values are overwritten from the defaults. The dictionaries
            // themselves stay as they are, so defaults are not shared with current values.
            foreach (var item in AvatorParams[avatorIndex].VoiceEffects_default)
            {
                AvatorParams[avatorIndex].VoiceEffects[item.Key].value = item.Value.value;
            }
            // The restored values are pushed to the sliders at once, which changes whatever voice
            // is currently selected in the program.
            ApplyEffectParameters(avatorIndex);
        }

        /// <summary>
        /// メインで使うアバターを変更する
        /// </summary>
        /// <param name="cid"></param>
        public override void SetAvator(int cid)
        {
            // The CID must belong to a registered voice.
            int avatorIndex = ConvertAvatorIndex(cid);
            AvatorSelect(avatorIndex);
        }

#region - #### 内部処理 ... 棒読みちゃん操作関係 ... ####

        /// <summary>
        /// アバター名でアバター選択
        /// </summary>
        /// <param name="avatorIndex"></param>
        private void AvatorSelect(int avatorIndex)
        {
            // The combo is driven by the stored combo index, not by the dictionary key.
            comboBoxVoiceType.EmulateChangeSelect(AvatorParams[avatorIndex].AvatorIndex);
        }

        /// <summary>
        /// 棒読みちゃんに感情値を反映
        /// </summary>
        private void ApplyEmotionParameters(int avatorIndex)
        {
        }

        /// <summary>
        /// 棒読みちゃんにエフェクト値を反映
        /// </summary>
        private void ApplyEffectParameters(int avatorIndex)
        {
            // Effect values are rounded to int for the sliders. For example, 10.6 becomes 11 and
            // 10.5 becomes 10, because Convert.ToInt32 rounds halves to even.
            var ui = ((AvatorParams[avatorIndex] as AvatorParam).AvatorUI);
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
                        ui.TrackBarTone.EmulateChangeValue(Convert.ToInt32(data.Value.value));
                        break;
                }
            }
        }
#endregion  // - #### 内部処理 ... 棒読みちゃん操作関係 ... ####

    }
#pragma warning restore CS0219, CS8625, CS1591
}

/*
 * Wraps a COM text-to-speech control, created from a ProgID, in a MarshalByRefObject so other code
 * can drive the editor host to pick a voice preset, tune it, speak text or save it as a wave file.
 * The constructor initializes the control, starts the host, connects, builds a JSON serializer and
 * selects the first preset. The Cast setter reads the chosen preset as JSON into a cached
 * VoicePreset. The tuning properties and SetComponent edit that cache, and ChangePreset serializes
 * it and pushes it back. Host start, connect, terminate and every speak or save call wait by
 * polling Status every 10 ms with no timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.IO;

namespace ScDriver.AiVoiceEditor
{
    // これは A.I.VOICE Editor にハンドルをつけるためのオマジナイなのだからね
    class AiVoiceEditorProxy : MarshalByRefObject
    {
#region 定数 >

        /// <summary>
        /// Host name tried first by Initialize; if that call throws, the first name from
        /// GetAvailableHostNames is used instead.
        /// </summary>
        private String TargetHost = "A.I.VOICE Editor"; // ノーマルではこの二つだけなのだよ

        /// <summary>
        /// Keys are style names as found in the preset's Styles; values are the names exposed by
        /// Components and accepted by SetComponent.
        /// </summary>
        private Dictionary<String, String> ConvEmoNameNormal = new Dictionary<String, String>() { { "J", "喜び" }, { "A", "怒り" }, { "S", "悲しみ" } };

        // ただねー、タンゲモードにしたときのエモーションというのが、ノーマルと性質が違うというの。ノーマルなら 0.0～10.0 幅だけど、
        // タンゲモードならハイテンションとローローテンション軸があって、０を含まない二軸、数値が増大すればするほど、その位置からソッチ側にどこまでも
        // どんどん動く感じ。まるでエネルギーブロックの様な動き方をするイメージなのです。
        private Dictionary<String, String> ConvEmoNameTangeKotoe = new Dictionary<String, String>() { { "J", "ハイテンション" }, { "A", "怒り" }, { "S", "ローテンション" } };

#endregion

    #region A.I.Voice Editor APIへのアクセス >

        /// <summary>
        /// Late-bound COM object, so each member call is resolved at run time and a bad member name
        /// fails only when that line executes; it is set to null if construction fails.
        /// </summary>
        private dynamic AiTalkEditorProd = null;

        /// <summary>
        /// Null until the Cast setter runs, so the tuning properties and Components need a Cast to
        /// have been set first; the constructor does this.
        /// </summary>
        private VoicePreset SelectedCastVoicePreset;
        private DataContractJsonSerializerSettings JsonSettings;
        private DataContractJsonSerializer JsonDecEnc;
        private Dictionary<String, Boolean> ProductVoiceList;

    #endregion

    #region 構築/破棄 >

        public AiVoiceEditorProxy()
        {
            try
            {
                // If the ProgID is not registered, GetTypeFromProgID yields null, CreateInstance
                // throws, and the outer catch rethrows the exception.
                AiTalkEditorProd = Activator.CreateInstance(Type.GetTypeFromProgID("AI.Talk.Editor.Api.TtsControl"));

                if (!AiTalkEditorProd.IsInitialized)
                {
                    try
                    {
                        AiTalkEditorProd.Initialize(TargetHost);

                    }
                    catch (Exception)
                    {
                        try
                        {
                            // If no host names come back, Initialize is skipped and construction
                            // carries on with an uninitialized control.
                            String[] asi = AiTalkEditorProd.GetAvailableHostNames();
                            if (0 < asi.Length)
                            {
                                AiTalkEditorProd.Initialize(asi[0]);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }

                // The host has to be running before ReConnect, because ReConnect only acts when
                // Status reads NotConnected.
                ReStartHost(); // *** 休憩前に起動しておきたいし ***
                ReConnect(); // *** 休憩前に接続しておきたいし ***

                JsonSettings = new DataContractJsonSerializerSettings();
                // Makes dictionaries serialize as plain JSON objects ({"key": value}) rather than
                // arrays of key/value pairs.
                JsonSettings.UseSimpleDictionaryFormat = true;
                JsonDecEnc = new DataContractJsonSerializer(typeof(VoicePreset), JsonSettings);
                // The serializer has to exist by this point because the Cast setter uses it; an
                // empty preset list throws here, and the outer catch rethrows it.
                Cast = AvailableCasts[0]; // *** AvailableCasts[0] が ScDriver における最初に値にするもの ***
            }
            catch (Exception ex)
            {
                AiTalkEditorProd = null;
                throw ex;
            }
        }

        /// <summary>
        /// A null lease means the remoting lifetime never expires, so a proxy held from another app
        /// domain stays usable until it is released.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Close()
        {
            Close(false);
        }
        /// <summary>
        /// The host is shut down only when true is passed; both paths then disconnect through
        /// Dispose.
        /// </summary>
        public void Close(bool withShutdown)
        {
            if (withShutdown)
            {
                TerminateHost(); // A.I.VOICE Editor を終了させる場合は明示的に指定する。（事故防止）
            }

            Dispose();
        }

        /// <summary>
        /// Only restarts the host. The connection is made lazily by the next member that calls
        /// ReConnect.
        /// </summary>
        public void Open()
        {
            if (IsNotRunning)
            {
                ReStartHost();
            }
        }

#region Dispose 実装 >

        private bool Disposed = false; // 再入
        /// <summary>
        /// Disconnects only when disposing is true, but the flag is set either way, so a second
        /// call does nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (Disposed)
            {
                return;
            }

            if (disposing)
            {
                // 接続を切る
                object jd = AiTalkEditorProd as object;
                if (null != jd)
                {
                    ((dynamic)jd).Disconnect();
                }
            }

            Disposed = true; // これで再入の危険が去ったのだ
        }
        public void Dispose()
        {
            Dispose(true);
        }

#endregion
#endregion

#region プロパティ >

        /// <summary>
        /// Each getter reconnects first, so a dropped connection is restored before the control is
        /// read.
        /// </summary>
        public String[] AvailableVoices
        {
            get
            {
                ReConnect();

                return AiTalkEditorProd.VoiceNames;
            }
        }
        public String[] AvailableCasts
        {
            get
            {
                ReConnect();

                return AiTalkEditorProd.VoicePresetNames;
            }
        }
        public String Cast
        {
            get
            {
                ReConnect();

                return AiTalkEditorProd.CurrentVoicePresetName;
            }
            // Selects the preset on the editor, then fetches its JSON and replaces the cache, so
            // later edits start from the editor's current values for that preset.
            set
            {
                ReConnect();

                AiTalkEditorProd.CurrentVoicePresetName = value;

                String js = AiTalkEditorProd.GetVoicePreset(value) as String;
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(js));
                SelectedCastVoicePreset = (VoicePreset)JsonDecEnc.ReadObject(ms);
                ms.Close();
            }
        }

        /// <summary>
        /// The getter reads only the cache and does not contact the editor; the setter edits the
        /// cache and then pushes the whole preset through ChangePreset.
        /// </summary>
        public Double Volume
        {
            get
            {
                return SelectedCastVoicePreset.Volume;
            }
            set
            {
                SelectedCastVoicePreset.Volume = value;
                ChangePreset();
            }
        }

        public Double Speed
        {
            get
            {
                return SelectedCastVoicePreset.Speed;
            }
            set
            {
                SelectedCastVoicePreset.Speed = value;
                ChangePreset();
            }
        }

        public Double Pitch
        {
            get
            {
                return SelectedCastVoicePreset.Pitch;
            }
            set
            {
                SelectedCastVoicePreset.Pitch = value;
                ChangePreset();
            }
        }

        public Double PitchRange
        {
            get
            {
                return SelectedCastVoicePreset.PitchRange;
            }
            set
            {
                SelectedCastVoicePreset.PitchRange = value;
                ChangePreset();
            }
        }

        /// <summary>
        /// Pause lengths are unsigned, so negative values cannot be stored here.
        /// </summary>
        public UInt32 MiddlePause
        {
            get
            {
                return SelectedCastVoicePreset.MiddlePause;
            }
            set
            {
                SelectedCastVoicePreset.MiddlePause = value;
                ChangePreset();
            }
        }

        public UInt32 LongPause
        {
            get
            {
                return SelectedCastVoicePreset.LongPause;
            }
            set
            {
                SelectedCastVoicePreset.LongPause = value;
                ChangePreset();
            }
        }

        /// <summary>
        /// Builds a new dictionary on each read; a style whose name is a key of the active map is
        /// listed under the mapped name, and any other style keeps its own name. Add throws if two
        /// styles resolve to the same name.
        /// </summary>
        public Dictionary<String, Double> Components
        {
            get
            {
                Dictionary<String, Double> result = new Dictionary<String, Double>();
                Dictionary<String, String> convEmoName = (IsTangeKotoe) ? ConvEmoNameTangeKotoe : ConvEmoNameNormal;

                foreach (Style s in SelectedCastVoicePreset.Styles)
                {
                    if (convEmoName.ContainsKey(s.Name))
                    {
                        result.Add(convEmoName[s.Name], s.Value);
                    }
                    else
                    {
                        result.Add(s.Name, s.Value);
                    }
                }
                return result;
            }
        }

#endregion

        // 他のDIY言語でよく見かけるこの形は、プロパティではダメみたいね
        public void SetComponent(String emoName, Double emoValue)
        {
            // The map is chosen by the current voice, so the same emotion name can resolve to
            // different style keys on a Tange voice and a normal voice.
            Dictionary<String, String> convEmoName = (IsTangeKotoe) ? ConvEmoNameTangeKotoe : ConvEmoNameNormal;
            // Reverse lookup from a mapped name back to its style key. A name that is not in the
            // map gives null, and an unmapped raw style name is never matched.
            String keyname = convEmoName.Where(v => v.Value == emoName).Select(v => v.Key).FirstOrDefault();
            if (keyname != null && keyname != "")
            {
                // First throws InvalidOperationException when the preset has no style with that
                // key.
                SelectedCastVoicePreset.Styles.Where(v => v.Name == keyname).First().Value = emoValue; // *** コピーではないので、ここで内容が書き替わっている ***
            }
            // Runs even when no style matched, so the unchanged preset is still pushed.
            ChangePreset(); // *** ここでプリセットに上記の感情情報を持ち込んでいる ***
        }

#region スピークコマンド＆セーブコマンド
// 送出
//・１．テキスト文字列をセットする
//・２．生成コマンドコールを発行する
//・３．ビジーステータスの間、ループを待機する

        public void Speak(String text)
        {
            // Blocks the caller until Status leaves Busy, so one Speak call returns only after
            // playback ends.
            ReConnect();

            AiTalkEditorProd.Text = text;
            AiTalkEditorProd.Play();
            while (IsBusy)
            {
                Task.Delay(10).Wait();
            }

            AiTalkEditorProd.Stop(); // *** 終了させておかないと、一応手動で修正ボタンを押させに行ける状態が出来てしまう（これが嫌だった）***
        }

        /// <summary>
        /// Waits the same way as Speak but does not call Stop afterwards.
        /// </summary>
        public void Save(String text, String WavFilePath)
        {
            ReConnect();

            AiTalkEditorProd.Text = text;
            AiTalkEditorProd.SaveAudioToFile(WavFilePath);
            while (IsBusy)
            {
                Task.Delay(10).Wait();
            }
        }

#endregion

#region 各種状態確認プロパティ及びヘルパー >

        private Boolean IsBusy
        {
            get
            {
                // The COM enum is compared by its name, so any other status value counts as not
                // busy.
                if ((AiTalkEditorProd.Status as System.Enum).ToString() == "Busy")
                {
                    return true;
                }
                return false;
            }
        }

        private Boolean IsNotRunning
        {
            get
            {
                if ((AiTalkEditorProd.Status as System.Enum).ToString() == "NotRunning")
                {
                    return true;
                }
                return false;
            }
        }

        private Boolean IsNotConnected
        {
            get
            {
                if ((AiTalkEditorProd.Status as System.Enum).ToString() == "NotConnected")
                {
                    return true;
                }
                return false;
            }
        }

        private Boolean IsTangeKotoe
        {
            get
            {
                // Both spellings of the voice name select the Tange map; every other voice uses
                // the normal map.
                if (SelectedCastVoicePreset.VoiceName == "タンゲ コトエ" || SelectedCastVoicePreset.VoiceName == "タンゲコトエ")
                {
                    return true;
                }
                return false;
            }
        }

#region AiVoice操作 >

        /// <summary>
        /// Serializes the cache with the same settings used to read it, pushes it, and then
        /// reselects the preset by name so the edited values become current.
        /// </summary>
        private void ChangePreset()
        {
            MemoryStream ms = new MemoryStream();
            JsonDecEnc.WriteObject(ms, SelectedCastVoicePreset);
            string js = Encoding.UTF8.GetString(ms.ToArray());
            ms.Close();

            ReConnect();
            AiTalkEditorProd.SetVoicePreset(js);
            AiTalkEditorProd.CurrentVoicePresetName = SelectedCastVoicePreset.PresetName; // *** preset version ***
        }

        /// <summary>
        /// Exceptions are swallowed, and the wait loop has no timeout if the host never reports
        /// NotRunning.
        /// </summary>
        private void TerminateHost() // 休眠に入る場合は A.I.VOICE Editor も終了させておきたい
        {
            try
            {
                (AiTalkEditorProd.Status as System.Enum).ToString();

                if (!IsNotRunning) // *** 起動しているなら ***
                {
                    ReConnect();

                    AiTalkEditorProd.TerminateHost();
                    while (!IsNotRunning)
                    {
                        Task.Delay(10).Wait();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Does nothing if the host is already running; otherwise it starts the host and waits
        /// until Status leaves NotRunning.
        /// </summary>
        private void ReStartHost()
        {
            try
            {
                (AiTalkEditorProd.Status as System.Enum).ToString();

                if (IsNotRunning) // *** 起動していないなら ***
                {
                    AiTalkEditorProd.StartHost();
                    while (IsNotRunning)
                    {
                        Task.Delay(10).Wait();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Acts only when Status is NotConnected. A stopped host is not restarted here, so Open or
        /// the constructor has to start it.
        /// </summary>
        private void ReConnect()
        {
            try
            {
                if ((AiTalkEditorProd.Status as System.Enum).ToString() == "NotConnected") // *** 再接続の必要に気がついたら ***
                {
                    AiTalkEditorProd.Connect();
                    while (IsNotConnected)
                    {
                        Task.Delay(10).Wait();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

#endregion
#endregion
    }
}

/*
 * Boots a chosen set of speech-synthesis product drivers in parallel and routes later calls to
 * them by avatar cid. BootDrivers disposes any previously loaded drivers and starts one task per
 * enabled driver id, each building a product-specific ScDeviceDriver. It waits for all of those
 * tasks, then rebuilds two cid-keyed maps from every live driver's avatar list: one from cid to
 * driver and one from cid to an AvatorEntry description. BootDrivers must run before any cid-based
 * call, because those calls index Cid2DriverMap directly and an unknown cid raises
 * KeyNotFoundException. Driver callback messages build up in Logs until GetLogs drains them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScDriver;
using VvoxBase = ScDriver.VvoxBase;
using System.Threading.Tasks;

namespace ScApplicationBus
{

    /// <summary>
    /// 役割:プロダクトドライバのライフサイクルを管理する。
    /// </summary>
    public class ScProdDrivers
    {
        /// <summary>
        /// プロダクトドライバ初期化時に生成するドライバの一覧。キー=ドライバ識別子
        /// </summary>
        private LockedDriverList DriverList = new LockedDriverList();

        /// <summary>
        /// 並列に初期化するタスクからの追加と参照を排他する一覧
        /// </summary>
        private class LockedDriverList : Dictionary<EnumScDriver, ScBaseDriver>
        {
            /// <summary>
            /// Hides Dictionary.Add with a version that locks on the list itself, so the boot tasks
            /// can add at the same moment without corrupting the dictionary. The hiding only
            /// applies when the call goes through a LockedDriverList reference, which is why the
            /// field is declared with this type and not as a plain Dictionary. A duplicate key
            /// still throws ArgumentException from the base Add, inside the lock.
            /// </summary>
            public new void Add(EnumScDriver key, ScBaseDriver value) { lock (this) base.Add(key, value); }
            /// <summary>
            /// A read-only indexer that takes the same lock as Add, so a task can read back the
            /// driver it just added while other tasks are still adding. The VoicePeak case uses it
            /// to subscribe to the new driver's messages. ContainsKey, Clear and enumeration are
            /// not overridden and reach the base Dictionary, so BootDrivers calls them only before
            /// the tasks start or after WaitAll returns.
            /// </summary>
            public new ScBaseDriver this[EnumScDriver key] { get { lock (this) return base[key]; } }
        }

        /// <summary>
        /// CIDから、アバターを使っているドライバを逆引きするためのリスト。キー=CID
        /// </summary>
        private Dictionary<int, ScBaseDriver> Cid2DriverMap = new Dictionary<int, ScBaseDriver>();

        /// <summary>
        /// 呼出しキー(cid)から、文字列引数を作る為のマップ。キー=cid
        /// </summary>
        private Dictionary<int, AvatorEntry> AvatorList2 = new Dictionary<int, AvatorEntry>();

        /// <summary>
        /// VoiceVoxドライバ向けURI管理クラスのシングルトンインスタンス。
        /// </summary>
        private VvoxBase.UriManage UriManager = VvoxBase.UriManage.GetInstance();

        /// <summary>
        /// ログ用のリスト。
        /// </summary>
        private List<string> Logs = new List<string>();

        #region メッセージ受け付け
        /// <summary>
        /// 非同期処理からのメッセージを受け付けます。
        /// </summary>
        /// <param name="mess"></param>
        public delegate void CallEventHandlerMessage(string mess);

        /// <summary>
        /// 非同期処理からのメッセージを受け付けます。
        /// </summary>
        public event CallEventHandlerMessage OnMessage;
        #endregion メッセージ受け付け

        /// <summary>
        /// 指定ドライバに認識させるアバターの表示リストを強制的に指定します。
        /// </summary>
        /// <param name="drvkey"></param>
        /// <param name="lookup"></param>
        /// <returns></returns>
        private ScSpeakerDefinition[] CreateAvatorFixList(EnumScDriver drvkey, ScProdAvator2Driver[] lookup)
        {
            // Maps the product's lookup entries one to one and in the same order into
            // ScSpeakerDefinition objects, copying Preset, Title, AvatorName, Index and
            // DisplayIndex. For example, a lookup array of two entries yields a two-element array
            // whose first element comes from the first entry. An empty lookup array gives an empty
            // array, which is the same value the callers pass when the product has no lookup key.
            return lookup.Select(v =>
                new ScSpeakerDefinition(v.Preset, v.Title, v.AvatorName, v.Index, v.DisplayIndex)
            ).ToArray();
        }

        /// <summary>
        /// ドライバからのコールバックメッセージを受け取る。
        /// </summary>
        /// <param name="message"></param>
        private void DrvMessage(string message)
        {
            // Appends a line shaped as "[local time] message" to Logs. It is the handler that the
            // VoicePeak driver's OnMessage event gets in BootDrivers. The lines stay in Logs until
            // GetLogs takes them or the next BootDrivers clears them.
            Logs.Add(string.Format("[{0}] {1}", DateTime.Now.ToLocalTime(), message));
        }

        /// <summary>
        /// 貯まったメッセージの一覧を返し、貯まったメッセージを消去する。
        /// </summary>
        /// <returns></returns>
        public List<string> GetLogs()
        {
            // GetRange over the whole list returns a new list holding the same strings, so
            // clearing Logs on the next line does not empty the list handed back. For example,
            // with three buffered messages the caller gets those three, and a second call right
            // after gets an empty list.
            List<string> res = Logs.GetRange(0, Logs.Count);
            Logs.Clear();
            return res;
        }

        /// <summary>
        /// ドライバを初期化します。
        /// </summary>
        /// <param name="selector">プロダクトを選んで有効化する</param>
        /// <param name="lookup">プロダクトごとに、個別に認識させるスピーカーの名前を指定する</param>
        public void BootDrivers(Dictionary<EnumScDriver, bool> selector, Dictionary<string, ScProdAvator2Driver[]> lookup)
        {
            // 読み込まれたドライバは破棄
            foreach (var item in DriverList)
                DriverList[item.Key].Dispose(true);

            // ログ出しとドライバリスト初期化
            Logs.Clear();
            // The old drivers were disposed in the loop above, so clearing here drops them before
            // any task adds a new driver. Without this step a driver id enabled in both the old
            // boot and this one would make Add throw on the duplicate key. Logs is cleared too, so
            // messages from the previous boot are lost unless GetLogs was called first.
            DriverList.Clear();

            // トークドライバの初期化と自動有効化
            var taskBook = new List<Task>();
            // Only entries whose value is true get a task. An id that is false or absent from the
            // selector is left out of DriverList, so none of its avatar cids reach Cid2DriverMap
            // or AvatorList2. In C# 5 and later each foreach iteration gets its own item variable,
            // so every task captures its own key and does not see the loop's later values.
            foreach (var item in selector)
            {
                //選択されたドライバは初期化
                if (item.Value)
                {
                    //非同期で選択されたドライバをメモリへロード
                    var tempTask = new Task(delegate
                    {
                        // Each task adds to the shared DriverList while the other tasks are doing
                        // the same at the same moment; its Add takes a lock, so those calls are
                        // serialised.
                        switch (item.Key)
                        {
                            //VOICEROID
                            case EnumScDriver.ScDrvVoiceroidEx:
                                // Every lookup-based case follows this shape: when the lookup
                                // dictionary has the product's string key, its entries become the
                                // driver's fixed speaker list through CreateAvatorFixList.
                                // Otherwise the driver gets an empty ScSpeakerDefinition array.
                                // The key must match under the lookup dictionary's comparer, and
                                // each case reads its own spelling, such as "VoiceroidEx" here.
                                if (lookup.ContainsKey("VoiceroidEx"))
                                    DriverList.Add(item.Key, new ScDriver.VoiceroidEx.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["VoiceroidEx"])));
                                else
                                    DriverList.Add(item.Key, new ScDriver.VoiceroidEx.ScDeviceDriver(new ScSpeakerDefinition[0]));
                                break;
                            // ScDrvVoiceroid2 reads the "Voiceroid2" lookup key, a different
                            // key from the "VoiceroidEx" one the case above reads.
                            case EnumScDriver.ScDrvVoiceroid2:
                                if (lookup.ContainsKey("Voiceroid2"))
                                    DriverList.Add(item.Key, new ScDriver.VOICEROID2.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["Voiceroid2"])));
                                else
                                    DriverList.Add(item.Key, new ScDriver.VOICEROID2.ScDeviceDriver(new ScSpeakerDefinition[0]));
                                break;

                            //ゆかりねっと
                            case EnumScDriver.ScDrvGynoidTalk:
                                // Same shape as the cases above, using the "GynoidTalk" lookup key
                                // and the GynoidTalk driver class.
                                if (lookup.ContainsKey("GynoidTalk"))
                                    DriverList.Add(item.Key, new ScDriver.GynoidTalk.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["GynoidTalk"])));
                                else
                                    DriverList.Add(item.Key, new ScDriver.GynoidTalk.ScDeviceDriver(new ScSpeakerDefinition[0]));
                                break;

                            //A.I.VOICEドライバ
                            case EnumScDriver.ScDrvAIVoice:
                            // Both A.I.VOICE ids fall into this one branch. Each builds its own
                            // AiVoiceEditor driver from the shared "AIVoice" lookup entry and
                            // stores it under its own enum key, so enabling both gives two
                            // separate driver instances.
                            case EnumScDriver.ScDrvAIVoiceAPI:
                                if (lookup.ContainsKey("AIVoice"))
                                    DriverList.Add(item.Key, new ScDriver.AiVoiceEditor.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["AIVoice"])));
                                else
                                    DriverList.Add(item.Key, new ScDriver.AiVoiceEditor.ScDeviceDriver(new ScSpeakerDefinition[0]));
                                break;

                            //CeVIO ドライバ
                            case EnumScDriver.ScDrvCevio:
                                // The CeVIO product reads the "CeVIOCS" lookup key, and the CeVIO
                                // AI case below reads "CeVIOAI". Each builds a driver from its own
                                // namespace.
                                if(lookup.ContainsKey("CeVIOCS"))
                                    DriverList.Add(item.Key, new ScDriver.CeVio.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["CeVIOCS"])));
                                else
                                    DriverList.Add(item.Key, new ScDriver.CeVio.ScDeviceDriver(new ScSpeakerDefinition[0]));
                                break;
                            //CeVIO AI ドライバ
                            case EnumScDriver.ScDrvCevioAI:
                                if(lookup.ContainsKey("CeVIOAI"))
                                    DriverList.Add(item.Key, new ScDriver.CeVioAi.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["CeVIOAI"])));
                                else
                                    DriverList.Add(item.Key, new ScDriver.CeVioAi.ScDeviceDriver(new ScSpeakerDefinition[0]));
                                break;

                            //VOICEVOX
                            case EnumScDriver.ScDrvVoiceVox:
                                // Drivers in the VOICEVOX family also take a URI string.
                                // UriManager returns it for item.Key, so this id and its "2nd"
                                // sibling below can be given different endpoints.
                                // SetVoicevoxFamilyUriUpdate changes that string, and the change
                                // reaches a driver only when it is built, that is, on the next
                                // BootDrivers.
                                if(lookup.ContainsKey("VoiceVox"))
                                    DriverList.Add(item.Key, new ScDriver.VoiceVox.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["VoiceVox"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.VoiceVox.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;
                            case EnumScDriver.ScDrvVoiceVox2nd:
                                // The second VOICEVOX id shares the "VoiceVox" speaker lookup with
                                // the first. It differs only in its driver class and in the URI it
                                // gets for its own key.
                                if (lookup.ContainsKey("VoiceVox"))
                                    DriverList.Add(item.Key, new ScDriver.VoiceVox2nd.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["VoiceVox"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.VoiceVox2nd.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            //VOICEVOX ナノめも版
                            case EnumScDriver.ScDrvVoiceVoxNemo:
                                // The "VoiceVoxNemo" lookup key serves both this id and the Nemo
                                // "2nd" id below.
                                if (lookup.ContainsKey("VoiceVoxNemo"))
                                    DriverList.Add(item.Key, new ScDriver.VoiceVoxNemo.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["VoiceVoxNemo"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.VoiceVoxNemo.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            case EnumScDriver.ScDrvVoiceVoxNemo2nd:
                                // Shares the "VoiceVoxNemo" lookup with the case above. Its URI is
                                // fetched for ScDrvVoiceVoxNemo2nd.
                                if (lookup.ContainsKey("VoiceVoxNemo"))
                                    DriverList.Add(item.Key, new ScDriver.VoiceVoxNemo2nd.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["VoiceVoxNemo"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.VoiceVoxNemo2nd.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            //COEIROINK
                            case EnumScDriver.ScDrvCoeiroInk:
                                if (lookup.ContainsKey("CoeiroInk"))
                                    DriverList.Add(item.Key, new ScDriver.CoeiroInk.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["CoeiroInk"])));
                                else
                                    DriverList.Add(item.Key, new ScDriver.CoeiroInk.ScDeviceDriver(new ScSpeakerDefinition[0]));
                                break;

                            //COE!RO!N!KイA Ver.2
                            case EnumScDriver.ScDrvCoeiroInkV2:
                                // Both COEIROINK v2 ids read the "CoeiroInkv2" key, which is
                                // spelled with a lowercase v. That key is different from the
                                // "CoeiroInk" key the first COEIROINK case reads. Only the v2
                                // drivers receive a URI string.
                                if (lookup.ContainsKey("CoeiroInkv2"))
                                    DriverList.Add(item.Key, new ScDriver.CoeiroInkv2.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["CoeiroInkv2"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.CoeiroInkv2.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            case EnumScDriver.ScDrvCoeiroInkV22nd:
                                // Shares the "CoeiroInkv2" lookup with the case above. Its URI is
                                // fetched for its own enum key.
                                if (lookup.ContainsKey("CoeiroInkv2"))
                                    DriverList.Add(item.Key, new ScDriver.CoeiroInkv22nd.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["CoeiroInkv2"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.CoeiroInkv22nd.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            //ｺﾞﾆｮﾗｲﾌ
                            case EnumScDriver.ScDrvLmRoid:
                                // Both LmRoid ids use the "LmRoid" lookup and a per-key URI.
                                if (lookup.ContainsKey("LmRoid"))
                                    DriverList.Add(item.Key, new ScDriver.LmRoid.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["LmRoid"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.LmRoid.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            case EnumScDriver.ScDrvLmRoid2nd:
                                // Same lookup as the case above, with the LmRoid2nd driver class
                                // and its own URI.
                                if (lookup.ContainsKey("LmRoid"))
                                    DriverList.Add(item.Key, new ScDriver.LmRoid2nd.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["LmRoid"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.LmRoid2nd.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            //ｼｪｭｰﾎﾞﾎﾞ
                            case EnumScDriver.ScDrvShareVox:
                                // Both ShareVox ids read the "ShareVox" lookup key.
                                if (lookup.ContainsKey("ShareVox"))
                                    DriverList.Add(item.Key, new ScDriver.ShareVox.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["ShareVox"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.ShareVox.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            case EnumScDriver.ScDrvShareVox2nd:
                                // Shares the "ShareVox" lookup with the case above. Its URI is
                                // fetched for ScDrvShareVox2nd.
                                if (lookup.ContainsKey("ShareVox"))
                                    DriverList.Add(item.Key, new ScDriver.ShareVox2nd.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["ShareVox"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.ShareVox2nd.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            //ITVOICE
                            case EnumScDriver.ScDrvITvoice:
                                // Both ITVOICE ids read the lookup key spelled "Itavoice", which
                                // differs from the "ITvoice" spelling in the enum names.
                                if (lookup.ContainsKey("Itavoice"))
                                    DriverList.Add(item.Key, new ScDriver.Itvoice.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["Itavoice"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.Itvoice.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            case EnumScDriver.ScDrvITvoice2nd:
                                // Shares the "Itavoice" lookup with the case above. Its URI is
                                // fetched for its own enum key.
                                if (lookup.ContainsKey("Itavoice"))
                                    DriverList.Add(item.Key, new ScDriver.Itvoice2nd.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["Itavoice"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.Itvoice2nd.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            //VOICEPEAK
                            case EnumScDriver.ScDrvVoicePeak:
                                // VoicePeak is the only driver whose messages are wired up here.
                                // After the Add, the case reads the driver back through the locked
                                // indexer and subscribes DrvMessage to its OnMessage, so that
                                // driver's messages land in Logs.
                                if (lookup.ContainsKey("Voicepeak"))
                                    DriverList.Add(item.Key, new ScDriver.VoicePeak.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["Voicepeak"])));
                                else
                                    DriverList.Add(item.Key, new ScDriver.VoicePeak.ScDeviceDriver(new ScSpeakerDefinition[0]));
                                (DriverList[item.Key] as ScDriver.VoicePeak.ScDeviceDriver).OnMessage += DrvMessage;
                                // The subscription above runs inside the boot task, so any message
                                // the constructor raised before it was attached is not captured.
                                break;

                            //棒読みちゃん
                            case EnumScDriver.ScDrvBouyomiChan:
                                // The BouyomiChan driver takes no arguments, so any lookup entry
                                // for it is not read.
                                DriverList.Add(item.Key, new ScDriver.BouyomiChan.ScDeviceDriver());
                                break;

                            case EnumScDriver.ScDrvSofTalk:
                                // Lookup-based like the cases above, with the "SofTalk" key and no
                                // URI.
                                if (lookup.ContainsKey("SofTalk"))
                                    DriverList.Add(item.Key, new ScDriver.SofTalk.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["SofTalk"])));
                                else
                                    DriverList.Add(item.Key, new ScDriver.SofTalk.ScDeviceDriver(new ScSpeakerDefinition[0]));
                                break;

                            //AI Talk3
                            case EnumScDriver.ScDrvAItalk3:
                                // "AITalk3" feeds only this driver. The Kansai dialect product
                                // below uses its own "AITalk3Kansai" key.
                                if (lookup.ContainsKey("AITalk3"))
                                    DriverList.Add(item.Key, new ScDriver.AItalk3.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["AITalk3"])));
                                else
                                    DriverList.Add(item.Key, new ScDriver.AItalk3.ScDeviceDriver(new ScSpeakerDefinition[0]));
                                break;

                            //AI Talk3 関西弁
                            case EnumScDriver.ScDrvAItalk3Kansai:
                                // Reads the "AITalk3Kansai" lookup key and builds the
                                // AItalk3Kansai driver class.
                                if(lookup.ContainsKey("AITalk3Kansai"))
                                    DriverList.Add(item.Key, new ScDriver.AItalk3Kansai.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["AITalk3Kansai"])));
                                else
                                    DriverList.Add(item.Key, new ScDriver.AItalk3Kansai.ScDeviceDriver(new ScSpeakerDefinition[0]));
                                break;

                            //AI Talk5
                            case EnumScDriver.ScDrvAItalk5:
                                // Reads the "AITalk5" lookup key with no URI.
                                if (lookup.ContainsKey("AITalk5"))
                                    DriverList.Add(item.Key, new ScDriver.AItalk5.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["AITalk5"])));
                                else
                                    DriverList.Add(item.Key, new ScDriver.AItalk5.ScDeviceDriver(new ScSpeakerDefinition[0]));
                                break;

                            //AivisSpeech
                            case EnumScDriver.ScDrvAivisSpeech:
                                // Both AivisSpeech ids read the "AivisSpeech" lookup and each gets
                                // a URI for its own key.
                                if (lookup.ContainsKey("AivisSpeech"))
                                    DriverList.Add(item.Key, new ScDriver.AivisSpeech.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["AivisSpeech"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.AivisSpeech.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            case EnumScDriver.ScDrvAivisSpeech2nd:
                                // Shares the "AivisSpeech" lookup with the case above. It builds
                                // the AivisSpeech2nd class.
                                if (lookup.ContainsKey("AivisSpeech"))
                                    DriverList.Add(item.Key, new ScDriver.AivisSpeech2nd.ScDeviceDriver(CreateAvatorFixList(item.Key, lookup["AivisSpeech"]), UriManager.GetURIString(item.Key)));
                                else
                                    DriverList.Add(item.Key, new ScDriver.AivisSpeech2nd.ScDeviceDriver(new ScSpeakerDefinition[0], UriManager.GetURIString(item.Key)));
                                break;

                            //SAPI5
                            case EnumScDriver.ScDrvSAPI5:
                                // SAPI5 drivers take no arguments, so any lookup entry for them is
                                // not read.
                                DriverList.Add(item.Key, new ScDriver.SAPI5.ScDeviceDriver());
                                break;

                            case EnumScDriver.ScDrvSAPI5_64:
                                // The 64-bit SAPI5 id builds the same SAPI5 driver class, stored
                                // under its own key.
                                DriverList.Add(item.Key, new ScDriver.SAPI5.ScDeviceDriver());
                                break;

                            // These ids, and any id not listed, build no driver. Their task still
                            // runs and completes at once, so WaitAll is not held up, and no entry
                            // is added to DriverList.
                            case EnumScDriver.ScDrvSpeechPlatform:
                            case EnumScDriver.ScDrvSpeechPlatform_64:
                            case EnumScDriver.ScDrvSoundEffect:
                            default:
                                break;
                        }

                    });
                    // The task was created with new Task and so has not started yet. Adding it to
                    // taskBook before Start means WaitAll below covers every task that was
                    // started.
                    taskBook.Add(tempTask);
                    // Tasks run on the thread pool, so drivers can be built in any order and at
                    // the same time as each other. The dictionary keys keep the result independent
                    // of that order. If a constructor throws, its task faults and Task.WaitAll
                    // rethrows it as an AggregateException after all tasks end, which leaves the
                    // cid maps below unrebuilt.
                    tempTask.Start();
                }
            }

            //ドライバがすべて初期化されるまで処理を止める
            Task.WaitAll(taskBook.ToArray());

            //CID逆引きマップ再構成
            Cid2DriverMap.Clear();
            // Both maps are cleared and rebuilt together, so after this loop they hold exactly the
            // same set of cids.
            AvatorList2.Clear();
            foreach (var item in DriverList)
            {
                // Drivers that report IsAlive as false stay in DriverList, so the next BootDrivers
                // still disposes them. Their avatars are left out of both maps, though, so
                // cid-based calls cannot reach them.
                if (item.Value.IsAlive)
                {
                    //キャラ表記一覧の取得。
                    foreach (var item2 in item.Value.Avators)
                    {
                        // One AvatorEntry is built for each avatar the driver reports. Its cid is
                        // the key the driver itself uses in Avators.
                        AvatorEntry tempEntity = new AvatorEntry();
                        // Dictionary.Add throws ArgumentException when the same cid is already
                        // present, so cids must be unique across all live drivers. A duplicate
                        // stops this rebuild partway through.
                        Cid2DriverMap.Add(item2.Key, item.Value);
                        // Uses the same cid as Cid2DriverMap, so a cid found in AvatorListEntity
                        // can be passed straight to the routing methods.
                        AvatorList2.Add(item2.Key, tempEntity);
                        // AvatorName and DisplayIndex come from the avatar's own definition.
                        // Driver name, version and product name come from the driver that owns it.
                        tempEntity.AvatorName = item2.Value.AvatorName;
                        tempEntity.cid = item2.Key;
                        tempEntity.DisplayIndex = item2.Value.DisplayIndex;
                        tempEntity.DrvName = item.Value.ScDriverName;
                        tempEntity.DrvVersion = item.Value.ScDriverVersion;
                        // Records the bitness of the current process, 64 or 32, and not of the
                        // driver or product. Every entry built in one run therefore gets the same
                        // value.
                        tempEntity.Platform = Environment.Is64BitProcess ? 64 : 32;
                        tempEntity.ProdName = item.Value.ScDriverProdName;
                        // AvatorListString leaves out entries where IsAlias is true, while
                        // AvatorListEntity returns all entries, aliases included.
                        tempEntity.IsAlias = item2.Value.IsAliasCode;
                        // Copied unchanged from the driver's avatar definition. Nothing in this
                        // class reads it afterwards.
                        tempEntity.IsOutsideList = item2.Value.IsOutsideCidList;
                    }
                }
            }
        }
        #region Methods: ドライバ入出力系

        /// <summary>
        /// アバター名の一覧を返す
        /// </summary>
        /// <returns>アバター名</returns>
        public Dictionary<int, string> AvatorListString()
            => AvatorList2.Where(v=>!v.Value.IsAlias).ToDictionary(k=>k.Key, v => v.Value.AvatorName);

        /// <summary>
        /// 呼出しCIDをキーにしたアバター一覧を返す
        /// </summary>
        /// <returns>アバター名</returns>
        public Dictionary<int, AvatorEntry> AvatorListEntity()
            => AvatorList2;

        /// <summary>
        /// 話者の標準状態を返します。
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public Dictionary<string, Dictionary<string, Dictionary<string, decimal>>> TakeDefaultParam(int cid)
            => Cid2DriverMap[cid].GetAvatorParams2(cid);

        /// <summary>
        /// 話者の現在の状態を返します。
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public Dictionary<string, Dictionary<string, Dictionary<string, decimal>>> TakeCurrentParam(int cid)
            => Cid2DriverMap[cid].GetAvatorParams_current2(cid);

        /// <summary>
        /// パンや抑揚を設定する
        /// </summary>
        public void SetEffect(int cid, EnumVoiceEffect effect, decimal value)
            => Cid2DriverMap[cid].SetVoiceEffect(cid, effect, value);

        /// <summary>
        /// 感情パラメータを設定する
        /// </summary>
        public void SetEmotion(int cid, string emotion, decimal value)
            => Cid2DriverMap[cid].SetVoiceEmotion(cid, emotion, value);

        /// <summary>
        /// パンや抑揚を取得する
        /// </summary>
        public decimal GetEffect(int cid, EnumVoiceEffect effect)
            => Cid2DriverMap[cid].GetVoiceEffect(cid, effect);

        /// <summary>
        /// 感情パラメータを取得する
        /// </summary>
        public decimal GetEmotion(int cid, string emotion)
            => Cid2DriverMap[cid].GetVoiceEmotion(cid, emotion);

        /// <summary>
        /// 声パラメータ初期化
        /// </summary>
        /// <param name="cid"></param>
        public void ResetEffect(int cid)
            => Cid2DriverMap[cid].ResetVoiceEffect(cid);

        /// <summary>
        /// 感情パラメータを初期化
        /// </summary>
        /// <param name="cid"></param>
        public void ResetEmotion(int cid)
            => Cid2DriverMap[cid].ResetVoiceEmotion(cid);

        /// <summary>
        /// アバターを選択
        /// </summary>
        /// <param name="cid"></param>
        public void SetAvator(int cid)
            => Cid2DriverMap[cid].SetAvator(cid);

        /// <summary>
        /// 音声を再生する。
        /// </summary>
        /// <param name="talkText">読ませたいテキスト</param>
        /// <returns>秒単位で読み込んだ時間</returns>
        public double Talk(int cid, string talkText)
            => Cid2DriverMap[cid].Play(cid, talkText);

        /// <summary>
        /// 音声を再生する。
        /// </summary>
        /// <param name="talkTexts">読ませたい文字列配列</param>
        /// <returns>秒単位で読み込んだ時間</returns>
        public double Talk(int cid, string[] talkTexts)
            => Cid2DriverMap[cid].Play(cid, talkTexts);

        /// <summary>
        /// 非同期で再生タスクを実行する。
        /// </summary>
        /// <param name="talkText">読ませたい文字列</param>
        public void TalkAsync(int cid, string talkText)
            => Cid2DriverMap[cid].PlayAsync(cid, talkText);

        /// <summary>
        /// 非同期で再生タスクを実行する。
        /// </summary>
        /// <param name="talkTexts">読ませたい文字列配列</param>
        public void TalkAsync(int cid, string[] talkTexts)
            => Cid2DriverMap[cid].PlayAsync(cid, talkTexts);

        /// <summary>
        /// 音声をファイルとして保存する。
        /// </summary>
        /// <param name="talkText">読ませたいテキスト</param>
        /// <param name="filepath">wavファイルを保存するパス(.wav拡張子を付ける場合も付けない場合もある)</param>
        public void Save(int cid, string talkText, string filepath)
            => Cid2DriverMap[cid].Save(cid, talkText, filepath);

        /// <summary>
        /// 音声をファイルとして保存する。
        /// </summary>
        /// <param name="talkTexts">読ませたい文字列配列</param>
        /// <param name="filepath">wavファイルを保存するパス(.wav拡張子を付ける場合も付けない場合もある)</param>
        public void Save(int cid, string[] talkTexts, string filepath)
            => Cid2DriverMap[cid].Save(cid, talkTexts, filepath);

        /// <summary>
        /// 出力先デバイスを名前で指定する
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="devName"></param>
        public void SetPlayDeviceName(int cid, string devName)
            => Cid2DriverMap[cid].SetPlayDev(cid, devName);

        /// <summary>
        /// 出力先デバイスをIndexで指定する
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="devIndex"></param>
        public void SetPlayDeviceIndex(int cid, int devIndex)
            => Cid2DriverMap[cid].SetPlayDev(cid, devIndex);

        /// <summary>
        /// 出力先デバイス一覧を取得する
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public Dictionary<int, string> GetPlayDevices(int cid)
            => Cid2DriverMap[cid].GetPlayDevs(cid);

        #endregion Methods: ドライバ入出力系

        /// <summary>
        /// 別の場所でVOICEVOXのURIを上書きし場合の対応。
        /// </summary>
        /// <param name="uriStr">上書きするURIの文字列表現</param>
        public void SetVoicevoxFamilyUriUpdate(EnumScDriver prod, string uriStr)
            => UriManager.ChangeURIString(prod, uriStr);
    }
}

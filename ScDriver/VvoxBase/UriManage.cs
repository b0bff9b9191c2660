/*
 * Keeps one shared table mapping each supported product enum value to the HTTP address of its
 * local API, plus a separate copy of the startup defaults. Both tables are static and are filled
 * by the private constructor when the static _urimanage field is initialized, so the static GetURI
 * and the instance methods reached through GetInstance see the same data. The Change methods only
 * replace entries for products already present and report bad input as false while keeping the old
 * address. The getters return empty values for unknown products.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScDriver.VvoxBase
{
    /// <summary>
    /// 各音声合成ソフトAPI接続用URI設定情報管理用クラス
    /// </summary>
    public class UriManage
    {
        /// <summary>
        /// Current addresses, replaced entry by entry through ChangeURI and ChangeURIString; its
        /// set of keys is fixed by the constructor.
        /// </summary>
        static Dictionary<EnumScDriver, Uri> URITable;
        /// <summary>
        /// Separate copy of the startup addresses; nothing here writes to it after construction.
        /// </summary>
        static Dictionary<EnumScDriver, Uri> DefaultURITable;

        public static UriManage GetInstance()
        {
            return _urimanage;
        }

        /// <summary>
        /// 各音声合成ソフトAPI接続URL変更メソッド
        /// </summary>
        /// <param name="prod">変更対象の音声合成ソフトウェア定義</param>
        /// <param name="host">音声合成ソフトAPI接続ホスト</param>
        /// <param name="port">音声合成ソフトAPI接続ポート</param>
        /// <param name="firstpath">音声合成ソフトAPI接続ルートパス</param>
        /// <returns>true:URL変更成功 false:URL変更失敗</returns>
        public bool ChangeURI(EnumScDriver prod, string host, int port, string firstpath)
        {
            // A product missing from the table is never added: the change is skipped and the
            // method still returns true.
            if (URITable.ContainsKey(prod))
            {
                try
                {   // エラー発生しうる内包型の初期化と代入を纏める
                    var buf = new UriBuilder("http", host, port, firstpath);
                    URITable[prod] = buf.Uri;
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 各音声合成ソフトAPI接続URL変更メソッド
        /// </summary>
        /// <param name="prod">変更対象の音声合成ソフトウェア定義</param>
        /// <param name="uriStr">音声合成ソフトAPI接続URL</param>
        /// <returns>true:URL変更成功 false:URL変更失敗</returns>
        public bool ChangeURIString(EnumScDriver prod, string uriStr)
        {
            if (URITable.ContainsKey(prod))
            {
                try
                {   // エラー発生しうる内包型の初期化と代入を纏める
                    var buf = new Uri(uriStr.Trim('/'));
                    URITable[prod] = buf;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 各音声合成ソフトAPI接続URL取得メソッド
        /// </summary>
        /// <param name="prod">音声合成ソフトウェア定義</param>
        /// <returns>指定ソフトのホスト,ポート,パス情報 指定なきが場合はデフォルト設定</returns>
        public static (string host, int port, string path) GetURI(EnumScDriver prod)
        {
            // Unknown products get ("", 0, "") rather than an exception.
            string host = "";
            int port = 0;
            string path = "";
            if(URITable.ContainsKey(prod))
            {
                host = URITable[prod].Host;
                port = URITable[prod].Port;
                // Gives "/" for a root address such as port 50021, and "/v1" for the CoeiroInkV2
                // entries.
                path = URITable[prod].AbsolutePath;
            }

            return (host, port, path);
        }

        /// <summary>
        /// 各音声合成ソフトAPI接続URL文字列取得メソッド
        /// </summary>
        /// <param name="prod">音声合成ソフトウェア定義</param>
        /// <returns>指定ソフトのホスト,ポート情報 指定なきが場合はデフォルト設定</returns>
        public string GetURIString(EnumScDriver prod)
        {
            string rtnStr = "";

            if (URITable.ContainsKey(prod))
            {
                rtnStr = URITable[prod].AbsoluteUri.Trim('/');
            }

            return rtnStr;
        }

        /// <summary>
        /// デフォルトの各音声合成ソフトAPI接続URL文字列取得メソッド
        /// </summary>
        /// <param name="prod">音声合成ソフトウェア定義</param>
        /// <returns>指定ソフトのホスト,ポート情報 指定なきが場合はデフォルト設定</returns>
        public string GetDefaultURIString(EnumScDriver prod)
        {
            string rtnStr = "";

            // Reads the startup copy, so earlier ChangeURI or ChangeURIString calls do not affect
            // the result.
            if (DefaultURITable.ContainsKey(prod))
            {
                rtnStr = DefaultURITable[prod].AbsoluteUri.Trim('/');
            }

            return rtnStr;
        }

        /// <summary>
        /// 現在のURI設定が存在する音声合成ソフトAPI定義&URL文字列のDictionaryを取得
        /// </summary>
        public Dictionary<EnumScDriver, string> GetURIs
        {
            // Builds a new dictionary on each read; Uri.ToString keeps the trailing slash that
            // GetURIString trims.
            get => URITable.ToDictionary( k => k.Key, v => v.Value.ToString() );
        }

        /// <summary>
        /// Created during static initialization, which runs the private constructor and fills both
        /// static tables.
        /// </summary>
        private static UriManage _urimanage = new UriManage();

        private UriManage()
        {
            // Each first instance and its 2nd share one port.
            URITable = new Dictionary<EnumScDriver, Uri>() {
                { EnumScDriver.ScDrvVoiceVox, new Uri("http://127.0.0.1:50021") },
                { EnumScDriver.ScDrvVoiceVox2nd, new Uri("http://127.0.0.1:50021") },
                { EnumScDriver.ScDrvVoiceVoxNemo, new Uri("http://127.0.0.1:50121") },
                { EnumScDriver.ScDrvVoiceVoxNemo2nd, new Uri("http://127.0.0.1:50121") },
                { EnumScDriver.ScDrvLmRoid, new Uri("http://127.0.0.1:50073") },
                { EnumScDriver.ScDrvLmRoid2nd, new Uri("http://127.0.0.1:50073") },
                { EnumScDriver.ScDrvCoeiroInkV2, new Uri("http://127.0.0.1:50032/v1") },
                { EnumScDriver.ScDrvCoeiroInkV22nd, new Uri("http://127.0.0.1:50032/v1") },
                { EnumScDriver.ScDrvShareVox, new Uri("http://127.0.0.1:50025") },
                { EnumScDriver.ScDrvShareVox2nd, new Uri("http://127.0.0.1:50025") },
                { EnumScDriver.ScDrvITvoice, new Uri("http://127.0.0.1:49540") },
                { EnumScDriver.ScDrvITvoice2nd, new Uri("http://127.0.0.1:49540") },
                { EnumScDriver.ScDrvAivisSpeech, new Uri("http://127.0.0.1:10101") },
                { EnumScDriver.ScDrvAivisSpeech2nd, new Uri("http://127.0.0.1:10101") },
            };

            // Copying into a new dictionary keeps later replacements in URITable out of the
            // defaults.
            DefaultURITable = new Dictionary<EnumScDriver, Uri>(URITable);
        }
    }
}

/*
 * Drives VOICEROID+ EX through the AITalk3 driver. ScanAvators treats each process whose main
 * window title matches MainWindowTitle as one voice. It names that voice from the title and
 * registers it with AddAvator, together with a handle to that process's topmost window.
 */
namespace ScDriver.VoiceroidEx
{
    using System.Text.RegularExpressions;
    using Codeer.Friendly.Windows;
    using Codeer.Friendly.Windows.Grasp;

    /// <summary>
    /// VOICEROID+ EX ドライバ。画面構成は AITalk3 と同じだが、ボイスごとに別のプログラムが動き、
    /// ボイス一覧はない。タイトルが合うウインドウを1ボイスとして、そのウインドウの部品で操作する。
    /// </summary>
    public class ScDeviceDriver : ScDriver.AItalk3.ScDeviceDriver, IScBaseDriver
    {
        private const string DrvName = "VOICEROIDEX.Driver@voicedriver.example";
        private const string DrvVersion = "20250101/c";
        private const string DrvProdName = "VOICEROID+ EX";
        private const int CidBase = 1000;
        private const int MaxAvators = 1000;     // 次のドライバのCidBaseを越えない
        // 「VOICEROID＋ 結月ゆかり EX」のように、全角の＋、ボイス名、EX が並ぶ
        private const string MainWindowTitle = @"^VOICEROID＋ (.+) EX";

        public ScDeviceDriver(ScSpeakerDefinition[] list)
            : base(list, DrvName, DrvVersion, DrvProdName, CidBase, MaxAvators, MainWindowTitle)
        {
        }

        /// <summary>
        /// タイトルが合うウインドウごとに、タイトルのボイス名でボイスを登録する
        /// </summary>
        protected override void ScanAvators(ScSpeakerDefinition[] names, int cidBase, int maxAvators, string mainWindowTitle)
        {
            var processes = GetProductProcesses(mainWindowTitle);
            // The loop index i is passed as the voice's slot, so voice numbering follows the order
            // in which GetProductProcesses returns the processes.
            for (int i = 0; i < processes.Length; i++)
            {
                // Group 1 holds the voice name, so the title 「VOICEROID＋ 結月ゆかり EX」 gives 結月ゆかり.
                string avatorName = Regex.Match(processes[i].MainWindowTitle, mainWindowTitle).Groups[1].Value;
                // A new WindowsAppFriend attaches to each process, and FromZTop picks its topmost
                // window as the one whose controls are operated.
                AddAvator(names, cidBase, maxAvators, i, avatorName, WindowControl.FromZTop(new WindowsAppFriend(processes[i])));
            }
        }
    }
}

/*
 * A settable record holding the preset, title, name and two index values for one avatar, with no
 * logic of its own.
 */
namespace ScApplicationBus
{
    /// <summary>
    /// ドライバに認識させるアバターの指定。ScSpeakerDefinition の5引数コンストラクタへ順に渡る。
    /// </summary>
    public class ScProdAvator2Driver
    {
        public int Preset { get; set; }
        public string Title { get; set; }
        public string AvatorName { get; set; }
        public int Index { get; set; }
        public int DisplayIndex { get; set; }
    }
}

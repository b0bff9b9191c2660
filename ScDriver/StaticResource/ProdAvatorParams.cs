using System.Runtime.Serialization;
using ScDriver.VvoxBase;

namespace ScDriver.StaticResource
{
    /// <summary>
    /// 音声合成用のクエリ（audio_query）
    /// The six scales are the ones the drivers read and write; the rest round-trips unchanged.
    /// </summary>
    [DataContract]
    public class ProdAvatorParams
    {
        /// <summary>
        /// アクセント句の配列
        /// </summary>
        [DataMember]
        public VoiceVoxAccentPhrase[] accent_phrases { get; set; }

        /// <summary>
        /// 全体の話速
        /// </summary>
        [DataMember]
        public double speedScale { get; set; }

        /// <summary>
        /// 全体の音高
        /// </summary>
        [DataMember]
        public double pitchScale { get; set; }

        /// <summary>
        /// 全体の抑揚
        /// </summary>
        [DataMember]
        public double intonationScale { get; set; }

        /// <summary>
        /// 全体の音量
        /// </summary>
        [DataMember]
        public double volumeScale { get; set; }

        /// <summary>
        /// 音声の前の無音時間
        /// </summary>
        [DataMember]
        public double prePhonemeLength { get; set; }

        /// <summary>
        /// 音声の後の無音時間
        /// </summary>
        [DataMember]
        public double postPhonemeLength { get; set; }

        /// <summary>
        /// 音声データの出力サンプリングレート
        /// </summary>
        [DataMember]
        public int outputSamplingRate { get; set; }

        /// <summary>
        /// 音声データをステレオ出力するか否か
        /// </summary>
        [DataMember]
        public bool outputStereo { get; set; }

        /// <summary>
        /// 読み（AquesTalk風記法）
        /// </summary>
        [DataMember]
        public string kana { get; set; }
    }
}

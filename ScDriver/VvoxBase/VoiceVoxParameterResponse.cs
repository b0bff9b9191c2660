using System.Runtime.Serialization;

namespace ScDriver.VvoxBase
{
    /// <summary>
    /// アクセント句情報
    /// </summary>
    [DataContract]
    public class VoiceVoxAccentPhrase
    {
        /// <summary>
        /// モーラ配列
        /// </summary>
        [DataMember]
        public VoiceVoxMora[]moras{get;set;}
        /// <summary>
        /// アクセント箇所
        /// </summary>
        [DataMember]
        public int accent { get; set; }

        /// <summary>
        /// 無音モーラ
        /// </summary>
        [DataMember]
        public VoiceVoxPauseMora pause_mora { get; set; }
    }

    /// <summary>
    /// スタイル情報
    /// </summary>
    [DataContract]
    public class VoiceVoxSpeakerStyle
    {
        /// <summary>
        /// 名前
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Id
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; } = 0;
    }

    /// <summary>
    /// キャラクター情報
    /// </summary>
    [DataContract]
    public class VoiceVoxSpeaker
    {
        /// <summary>
        /// 名前
        /// </summary>
        [DataMember]
        public string name { get; set; }

        /// <summary>
        /// SpeakerUniqTag
        /// </summary>
        [DataMember]
        public string speaker_uuid { get; set; }

        /// <summary>
        /// スタイル
        /// </summary>
        [DataMember]
        public VoiceVoxSpeakerStyle[] styles { get; set; }

        /// <summary>
        /// VERSION
        /// </summary>
        [DataMember]
        public string version { get; set; }
    }
}

namespace ScDriver.VvoxBase
{
    /// <summary>
    /// モーラ情報
    /// </summary>
    [DataContract]
    public class VoiceVoxMora
    {
        [DataMember]
        public string text { get; set; }

        [DataMember]
        public string consonant { get; set; }

        [DataMember]
        public double? consonant_length { get; set; }

        [DataMember]
        public string vowel { get; set; }

        [DataMember]
        public double vowel_length { get; set; }

        [DataMember]
        public double pitch { get; set; }
    }

    /// <summary>
    /// 無音モーラ情報
    /// </summary>
    [DataContract]
    public class VoiceVoxPauseMora : VoiceVoxMora
    {
    }
}

/*
 * Wraps the SAPI SpVoice COM object through late-bound dynamic calls. The constructor creates one
 * voice and caches its token list, and every later member acts on that same voice. Voice selects a
 * voice by its index in AvailableVoices. Save points the voice's output at a WAV file stream for
 * one utterance and then restores the default output, so Save and Speak share that output setting.
 */
using System;
using System.Collections.Generic;

namespace ScDriver.SAPI5
{
	/// <summary>
	/// SAPI.SpVoice を dynamic で扱う。COM が無い環境では生成時に例外
	/// </summary>
	public class Sapi5Proxy
	{
		dynamic SpVoiceProd;
		dynamic VoiceTokens;

		public Sapi5Proxy()
		{
			SpVoiceProd = Activator.CreateInstance(Type.GetTypeFromProgID("SAPI.SpVoice"));
			// Empty attribute filters ask SAPI for every installed voice token, and that list
			// fixes the index order used by AvailableVoices and Voice.
			VoiceTokens = SpVoiceProd.GetVoices("", "");
		}

		public string[] AvailableVoices
		{
			get
			{
				List<string> list = new List<string>();
				for (int i = 0; i < VoiceTokens.Count; i++)
					list.Add(VoiceTokens.Item(i).GetDescription(0));
				return list.ToArray();
			}
		}

		/// <summary>
		/// AvailableVoices の順番で声を選ぶ
		/// </summary>
		public int Voice
		{
			set
			{
				SpVoiceProd.Voice = VoiceTokens.Item(value);
			}
		}

		public int Volume
		{
			get
			{
				int v = SpVoiceProd.Volume;
				return v;
			}
			set
			{
				SpVoiceProd.Volume = value;
			}
		}

		public int Rate
		{
			get
			{
				int v = SpVoiceProd.Rate;
				return v;
			}
			set
			{
				SpVoiceProd.Rate = value;
			}
		}

		public void Speak(string text)
		{
			// SVSFDefault(0):話し終わるまで戻らない
			SpVoiceProd.Speak(text, 0);
		}

		public void Save(string text, string WavFilePath)
		{
			dynamic stream = Activator.CreateInstance(Type.GetTypeFromProgID("SAPI.SpFileStream"));
			// SSFMCreateForWrite(3)
			stream.Open(WavFilePath, 3, false);
			// The output is redirected before speaking, so the synchronous Speak writes into the
			// file instead of the speakers.
			SpVoiceProd.AudioOutputStream = stream;
			try
			{
				SpVoiceProd.Speak(text, 0);
			}
			finally
			{
				stream.Close();
				// 既定の出力（スピーカー）に戻す
				SpVoiceProd.AudioOutputStream = null;
			}
		}
	}
}

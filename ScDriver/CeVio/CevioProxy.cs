/*
 * Creates a speech-synthesis COM object from a ProgID and forwards cast, voice-parameter,
 * emotion-component, speaking and file-output calls to it through late-bound dynamic calls. The
 * only state is that COM object, and it is set only in the constructors, so every member depends
 * on construction having succeeded. Deriving from MarshalByRefObject lets callers in another
 * application domain use it by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScDriver.CeVio
{
	public class CevioProxy:MarshalByRefObject
	{
		dynamic CevioTalkerProd;
		/// <summary>
		/// Evaluates to 180000 and is passed as the wait limit in Speak.
		/// </summary>
		double Timeout = 3 * 60 * 1000;

		public CevioProxy()
		{
			try
			{
				// When the ProgID is not registered or creation fails, the error is passed on to the
				// caller.
				CevioTalkerProd = Activator.CreateInstance(Type.GetTypeFromProgID("CeVIO.Talk.RemoteService.Talker"));
			}
			catch (Exception ex)
			{
				// Cleared before rethrowing so the instance holds no partial object; the bare
				// throw keeps the original stack trace.
				CevioTalkerProd = null;
				throw;
			}
		}
		/// <summary>
		/// 別の Talker クラス（CeVIO AI など）を ProgID で指定する。生成に失敗した時は上と同じ
		/// </summary>
		public CevioProxy(string progId)
		{
			try
			{
				CevioTalkerProd = Activator.CreateInstance(Type.GetTypeFromProgID(progId));
			}
			catch (Exception ex)
			{
				CevioTalkerProd = null;
				throw;
			}
		}
		public string[] AvailableCasts
		{
			get
			{
				List<string> list = new List<string>();
				dynamic casts = CevioTalkerProd.AvailableCasts;
				// Copies the COM array element by element into a managed string array for callers.
				for (int i = 0; i < casts.Length; i++)
					list.Add(casts[i]);
				return list.ToArray();
			}
		}

		public string Cast
		{
			get
			{
				dynamic v = CevioTalkerProd.Cast;
				return v;
			}
			set
			{
				CevioTalkerProd.Cast = value;
			}
		}

		public UInt32 Volume
		{
			get
			{
				UInt32 v = CevioTalkerProd.Volume;
				return v;
			}
			set
			{
				CevioTalkerProd.Volume = value;
			}
		}

		public UInt32 Speed
		{
			get
			{
				UInt32 v = CevioTalkerProd.Speed;
				return v;
			}
			set
			{
				CevioTalkerProd.Speed = value;
			}
		}

		public UInt32 Tone
		{
			get
			{
				UInt32 v = CevioTalkerProd.Tone;
				return v;
			}
			set
			{
				CevioTalkerProd.Tone = value;
			}
		}

		public UInt32 Alpha
		{
			get
			{
				UInt32 v = CevioTalkerProd.Alpha;
				return v;
			}
			set
			{
				CevioTalkerProd.Alpha = value;
			}
		}

		public UInt32 ToneScale
		{
			get
			{
				UInt32 v = CevioTalkerProd.ToneScale;
				return v;
			}
			set
			{
				CevioTalkerProd.ToneScale = value;
			}
		}

		public Dictionary<string, uint> Components
		{
			get
			{
				dynamic d = CevioTalkerProd.Components;
				Dictionary<string, uint> components = new Dictionary<string, uint>();
				// Builds a name-to-value map; Dictionary.Add throws if two components share a
				// name.
				for (int i = 0; i < d.Length; i++)
					components.Add(d[i].Name, d[i].Value);
				return components;
			}
		}

		public void SetComponent(string emoName, uint emoValue)
		{
			CevioTalkerProd.Components[emoName].Value = emoValue;
		}
		public string GetComponent(string emoName)
		{
			string v = CevioTalkerProd.Components[emoName].Value.ToString();
			return v;
		}

		public void Speak(string text)
		{
			dynamic speechState = CevioTalkerProd.Speak(text);
			// Blocks until speech ends or the limit passes; Stop then halts any speech still
			// playing.
			speechState.Wait(Timeout);
			CevioTalkerProd.Stop();

		}

		public void Save(string text, string WavFilePath)
		{
			CevioTalkerProd.OutputWaveToFile(text, WavFilePath);
		}
		/// <summary>
		/// Returning null gives this remoting object an unlimited lease.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}

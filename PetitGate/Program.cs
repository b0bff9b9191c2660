/*
 * Hosts one PetitGateObject as a WCF service over net.tcp and forwards each of its events to a
 * single ScProdDrivers instance. The arguments are applied first, then the handlers are wired,
 * then the host is opened and the listen address is printed.
 */
using System;
using System.ServiceModel;
using System.Threading;
using ScApplicationBus;

namespace PetitGate
{
  /// <summary>
  /// 起動プログラム：ScProdDrivers を PetitGateObject のイベントへ繋ぎ、WCF で公開する。
  /// 引数1:待受けアドレス（既定 net.tcp://127.0.0.1:50100/PetitGate）、引数2:VOICEPEAK の実行ファイル
  /// </summary>
  class Program
  {
    static void Main(string[] args)
    {
      string address = args.Length > 0 ? args[0] : "net.tcp://127.0.0.1:50100/PetitGate";
      // This is a static setting, assigned before any driver object is made.
      if (args.Length > 1) ScDriver.VoicePeak.ScDeviceDriver.VoicePeakPath = args[1];

      var drivers = new ScProdDrivers();
      var gate = new PetitGateObject();
      // Singular and plural events share a handler, e.g. OnTalk and OnTalks both bind
      // drivers.Talk, which resolves to whichever overload fits each event.
      gate.OnScanDevice += drivers.BootDrivers;
      gate.OnTalk += drivers.Talk;
      gate.OnTalks += drivers.Talk;
      gate.OnTalkAsync += drivers.TalkAsync;
      gate.OnTalksAsync += drivers.TalkAsync;
      gate.OnSave += drivers.Save;
      gate.OnSaves += drivers.Save;
      gate.OnSetEffect += drivers.SetEffect;
      gate.OnGetEffect += drivers.GetEffect;
      gate.OnResetEffect += drivers.ResetEffect;
      gate.OnSetEmotion += drivers.SetEmotion;
      gate.OnGetEmotion += drivers.GetEmotion;
      gate.OnResetEmotion += drivers.ResetEmotion;
      gate.OnSetAvator += drivers.SetAvator;
      gate.OnSetPlayDeviceName += drivers.SetPlayDeviceName;
      gate.OnSetPlayDeviceIndex += drivers.SetPlayDeviceIndex;
      gate.OnGetPlayDevices += drivers.GetPlayDevices;
      gate.OnTakeDefaultParam2 += drivers.TakeDefaultParam;
      gate.OnTakeCurrentParam2 += drivers.TakeCurrentParam;
      gate.OnTakeAvatorListString += drivers.AvatorListString;
      gate.OnTakeAvatorListEntity += drivers.AvatorListEntity;
      gate.OnGetLogs += drivers.GetLogs;
      gate.OnVoicevoxFamilyUriUpdate += drivers.SetVoicevoxFamilyUriUpdate;

      // The host is given this instance, so every client call reaches the same gate and the same
      // drivers.
      var host = new ServiceHost(gate);
      host.AddServiceEndpoint(typeof(IPetitGateObject), new NetTcpBinding(SecurityMode.None), address);
      // All handlers are attached before Open, so no call arrives at an unwired event.
      host.Open();
      Console.WriteLine(address);

      // プロセスが終了されるまで待受ける（古いコピーの終了は PetitKiller32 の役目）
      Thread.Sleep(Timeout.Infinite);
    }
  }
}

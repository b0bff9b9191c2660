using System;
using System.Collections.Generic;
using System.ServiceModel;
using ScApplicationBus;
using ScDriver;

namespace PetitGate
{
  public class PgEventArgs : EventArgs
  {
    public int cid;
    public string talkText, filePath = "";
    public string[] talkTexts;
    public Dictionary<string, decimal> effect;
    public Dictionary<string, decimal> emotion;
  }

  /// <summary>
  /// WCF contract. SessionMode.Required makes the service accept only bindings that support
  /// sessions, so each client works inside its own session.
  /// </summary>
  [ServiceContract(SessionMode = SessionMode.Required)]
  public interface IPetitGateObject
  {

    /// <summary>
    /// bootlist maps each driver to an on/off flag, and lookup maps strings to driver arrays. Both
    /// reach the OnScanDevice handler unchanged.
    /// </summary>
    [OperationContract()]
    void ScanDevice(Dictionary<EnumScDriver, bool> bootlist, Dictionary<string, ScProdAvator2Driver[]> lookup);

    [OperationContract()]
    void SetEffect(int cid, EnumVoiceEffect effect, decimal value);
    [OperationContract()]
    void SetEmotion(int cid, string emotion, decimal value);
    [OperationContract()]
    decimal GetEffect(int cid, EnumVoiceEffect effect);
    [OperationContract()]
    decimal GetEmotion(int cid, string emotion);

    [OperationContract()]
    void ResetEffect(int cid);

    [OperationContract()]
    void ResetEmotion(int cid);

    [OperationContract()]
    void SetAvator(int cid);

    [OperationContract()]
    double Talk(int cid, string talkText);

    [OperationContract()]
    double Talk2(int cid, string[] talkTexts);

    [OperationContract()]
    void TalkAsync(int cid, string talkText);

    [OperationContract()]
    void TalkAsync2(int cid, string[] talkTexts);

    [OperationContract()]
    void Save(int cid, string talkText, string saveFilename);

    [OperationContract()]
    void Save2(int cid, string[] talkTexts, string saveFilename);

    [OperationContract()]
    void SetPlayDeviceName(int cid, string devName);

    [OperationContract()]
    void SetPlayDeviceIndex(int cid, int devIndex);

    [OperationContract()]
    Dictionary<int, string> GetPlayDevices(int cid);

    /// <summary>
    /// Both parameter queries return three nested string-keyed levels that end in decimal values.
    /// Whatever handler builds the dictionaries decides what each level means.
    /// </summary>
    [OperationContract()]
    Dictionary<string, Dictionary<string, Dictionary<string, decimal>>> TakeDefaultParam2(int cid);

    [OperationContract()]
    Dictionary<string, Dictionary<string, Dictionary<string, decimal>>> TakeCurrentParam2(int cid);

    [OperationContract()]
    Dictionary<int, string> AvatorListString();

    [OperationContract()]
    Dictionary<int, AvatorEntry> AvatorListEntity();

    [OperationContract()]
    List<string> GetLogs();

    [OperationContract()]
    void SetVoicevoxFamilyUri(EnumScDriver prod, string uriStr);

  }

  /// <summary>
  /// InstanceContextMode.Single means one object serves every client and session, so its event
  /// handlers receive calls from all of them. With the default ConcurrencyMode those calls run one
  /// at a time. IncludeExceptionDetailInFaults sends the details of any exception a handler throws
  /// to the client inside the fault.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
  public class PetitGateObject : IPetitGateObject
  {
    /// <summary>
    /// Each delegate gives a handler the same parameters and return type as the operation that
    /// raises it.
    /// </summary>
    public delegate Dictionary<string, Dictionary<string, Dictionary<string, decimal>>> EventHanlerAPIa(int cid);
    public delegate Dictionary<int, string> EventHanlerAPIb();
    public delegate Dictionary<int, AvatorEntry> EventHanlerAPIc();
    public delegate Dictionary<int, string> EventHanlerAPId(int cid);
    public delegate void EventHanlerAPIe(EnumScDriver prod, string uriStr);

    public delegate void EventHanlerIF1(EnumScDriver drv, bool sw);
    public delegate void EventHanlerIF2(Dictionary<EnumScDriver, bool> bootlist, Dictionary<string, ScProdAvator2Driver[]> lookup);
    public delegate double EventHanlerIF3(int cid, string txt);
    public delegate double EventHanlerIF3a(int cid, string[] txts);
    public delegate void EventHanlerIF4(int cid, string txt);
    public delegate void EventHanlerIF4a(int cid, string[] txts);
    public delegate void EventHanlerIF5(int cid, string txt, string file);
    public delegate void EventHanlerIF5a(int cid, string[] txts, string file);
    public delegate void EventHanlerIF6(int cid, EnumVoiceEffect effect, decimal value);
    public delegate void EventHanlerIF7(int cid, string emotion, decimal value);
    public delegate decimal EventHanlerIF8(int cid, EnumVoiceEffect effect);
    public delegate decimal EventHanlerIF9(int cid, string emotion);
    public delegate void EventHanlerIF9a(int cid, int idx);
    public delegate void EventHanlerIF9b(int cid, string name);
    public delegate void EventHanlerIFa(int cid);
    public delegate List<string> EventHanlerIFb();

    /// <summary>
    /// Each operation only raises its matching event. A void operation does nothing when no handler
    /// is attached. If several handlers are attached, all of them run and a returned value comes
    /// from the last one invoked.
    /// </summary>
    public event EventHanlerIF2 OnScanDevice;
    public void ScanDevice(Dictionary<EnumScDriver, bool> bootlist, Dictionary<string, ScProdAvator2Driver[]> lookup)
      => OnScanDevice?.Invoke(bootlist, lookup);

    public event EventHanlerIF3 OnTalk;
    /// <summary>
    /// When no OnTalk handler is attached, ?. gives a null double?. The explicit cast then throws
    /// InvalidOperationException, which the client receives as a fault rather than as zero.
    /// </summary>
    public double Talk(int cid, string talkText) => (double)OnTalk?.Invoke(cid, talkText);

    public event EventHanlerIF3a OnTalks;
    /// <summary>
    /// Same cast rule as Talk: without an OnTalks handler the call throws instead of returning a
    /// number.
    /// </summary>
    public double Talk2(int cid, string[] talkTexts) => (double)OnTalks?.Invoke(cid, talkTexts);

    public event EventHanlerIF4 OnTalkAsync;
    public void TalkAsync(int cid, string talkText) => OnTalkAsync?.Invoke(cid, talkText);

    public event EventHanlerIF4a OnTalksAsync;
    public void TalkAsync2(int cid, string[] talkTexts) => OnTalksAsync?.Invoke(cid, talkTexts);

    public event EventHanlerIF5 OnSave;
    public void Save(int cid, string talkText, string saveFilename) => OnSave?.Invoke(cid, talkText, saveFilename);

    public event EventHanlerIF5a OnSaves;
    public void Save2(int cid, string[] talkTexts, string saveFilename) => OnSaves?.Invoke(cid, talkTexts, saveFilename);

    public event EventHanlerIF6 OnSetEffect;
    public void SetEffect(int cid, EnumVoiceEffect effect, decimal value)
      => OnSetEffect?.Invoke(cid, effect, value);

    public event EventHanlerIF7 OnSetEmotion;
    public void SetEmotion(int cid, string emotion, decimal value)
      => OnSetEmotion?.Invoke(cid, emotion, value);

    public event EventHanlerIF8 OnGetEffect;
    /// <summary>
    /// With no OnGetEffect handler the nullable result is null and the cast to decimal throws.
    /// GetEmotion below behaves the same way.
    /// </summary>
    public decimal GetEffect(int cid, EnumVoiceEffect effect)
      => (decimal)OnGetEffect?.Invoke(cid, effect);

    public event EventHanlerIF9 OnGetEmotion;
    public decimal GetEmotion(int cid, string emotion)
      => (decimal)OnGetEmotion?.Invoke(cid, emotion);

    public event EventHanlerIFa OnResetEffect;
    /// <summary>
    /// OnResetEffect, OnResetEmotion and OnSetAvator share one delegate type, so a handler gets
    /// only cid and must tell the three operations apart by which event it is attached to.
    /// </summary>
    public void ResetEffect(int cid) => OnResetEffect?.Invoke(cid);

    public event EventHanlerIFa OnResetEmotion;
    public void ResetEmotion(int cid) => OnResetEmotion?.Invoke(cid);

    public event EventHanlerIFa OnSetAvator;
    public void SetAvator(int cid) => OnSetAvator?.Invoke(cid);

    /// <summary>
    /// OnGetLogs is declared here, but GetLogs further down raises it. Its handler takes no
    /// arguments.
    /// </summary>
    public event EventHanlerIFb OnGetLogs;

    public event EventHanlerIF9a OnSetPlayDeviceIndex;
    /// <summary>
    /// The parameter is named idx here and devIndex in the contract. WCF matches parameters from
    /// the contract's names, so this name has no effect on clients.
    /// </summary>
    public void SetPlayDeviceIndex(int cid, int idx)
      => OnSetPlayDeviceIndex?.Invoke(cid, idx);

    public event EventHanlerIF9b OnSetPlayDeviceName;
    public void SetPlayDeviceName(int cid, string name)
      => OnSetPlayDeviceName?.Invoke(cid, name);

    public event EventHanlerAPId OnGetPlayDevices;
    /// <summary>
    /// Operations that return a reference type give null when no handler is attached, so callers
    /// must handle a null dictionary or list.
    /// </summary>
    public Dictionary<int, string> GetPlayDevices(int cid)
      => OnGetPlayDevices?.Invoke(cid);

    public event EventHanlerAPIa OnTakeDefaultParam2;
    public Dictionary<string, Dictionary<string, Dictionary<string, decimal>>> TakeDefaultParam2(int cid)
      => OnTakeDefaultParam2?.Invoke(cid);

    public event EventHanlerAPIa OnTakeCurrentParam2;
    public Dictionary<string, Dictionary<string, Dictionary<string, decimal>>> TakeCurrentParam2(int cid)
      => OnTakeCurrentParam2?.Invoke(cid);

    public event EventHanlerAPIb OnTakeAvatorListString;
    /// <summary>
    /// The two avatar list queries take no cid. The same results reach every caller, whatever its
    /// session.
    /// </summary>
    public Dictionary<int, string> AvatorListString()
      => OnTakeAvatorListString?.Invoke();
    public event EventHanlerAPIc OnTakeAvatorListEntity;
    public Dictionary<int, AvatorEntry> AvatorListEntity()
      => OnTakeAvatorListEntity?.Invoke();

    public List<string> GetLogs()
      => OnGetLogs?.Invoke();

    public event EventHanlerAPIe OnVoicevoxFamilyUriUpdate;
    /// <summary>
    /// prod and uriStr are forwarded untouched, and any checking of the URI text is left to the
    /// OnVoicevoxFamilyUriUpdate handler.
    /// </summary>
    public void SetVoicevoxFamilyUri(EnumScDriver prod, string uriStr)
      => OnVoicevoxFamilyUriUpdate?.Invoke(prod, uriStr);
  }
}

/*
 * Declares the program's shared contracts: generic listener and service interfaces for commands
 * and properties, interfaces for marshaling values through a raw nint pointer, product, profile,
 * HID and IPC callback contracts, and string constants and enums. The interfaces hold no state and
 * impose no call order themselves, so implementers supply all behavior.
 */
namespace QECommon;

/// <summary>
///  ICommandListened Class.
/// </summary>
public interface ICommandListened<_Property>
{
    /// <summary>
    /// The _Property type parameter appears in no member, so it only tells interfaces apart,
    /// letting one class implement ICommandListened for several distinct property types at once.
    /// </summary>
    void OnExecute();
}

/// <summary>
///  ICommandListened Class.
/// </summary>
public interface ICommandListened<_Property, _ParameterType>
{
    void OnExecute(in _ParameterType value);
}

public interface IPropService<_Property, _ValueType>
{
    void OnSet(in _ValueType value);

    _ValueType OnGet();
}

public interface IPropListened<_Property, _ValueType>
{
    void OnChanged(in _ValueType value);
}

public interface IPropListListened<_Property, _ValueType>
{
    /// <summary>
    /// Unlike IPropListened, the whole array of values is handed over in one call rather than one
    /// element at a time.
    /// </summary>
    void OnChanged(in _ValueType[] value);
}

/// <summary>
///  ICustomMarshalType Class.
/// </summary>
public interface ICustomMarshalType<_ValueType>
{
    int GetLength();

    /// <summary>
    /// Passing p by ref lets an implementation move the pointer past the bytes it handled, so
    /// several values can be written or read one after another through the same variable.
    /// </summary>
    void MarshalValue(ref nint p);

    _ValueType UnmarshalValue(ref nint p);
}

public interface ICustomMarshalTypeEx<_ValueType> : ICustomMarshalType<_ValueType>
{
    int GetLength();

    void MarshalValue(ref nint p);

    _ValueType UnmarshalValue(ref nint p);
    _ValueType UnmarshalValue(ref nint p, int length);
}

public interface ICustomMarshalTypeHID<_ValueType>
    : ICustomMarshalTypeEx<_ValueType>
{
    int GetHidDataLength();

    void MarshalHidValue(ref nint p);
}

public interface IConfigListener
{
    void OnIPCPortChanged(UInt16 ipcPort);
}

public static class IPCPath
{
    /// <summary>
    /// Being const, these strings are copied into every assembly that uses them, so changing one
    /// requires those assemblies to be rebuilt.
    /// </summary>
    public const string APPLICATION_IPC_PATH = "QE_APPLICATION";
    public const string QUANTUM_OSC_IPC_PATH = "QE_OSC_WINDOW";
}

public interface IProduct
{
    string GetProductType();

    string GetDeviceID();

    string GetDeviceModelName();

    string GetVersion();

    PRODUCT_INFO GetProductInfo();

    bool Create(QEIPC.Client ipcClient);

    void Destroy();
    bool IsReady();
    void OnReady();
    void OnNotReady();

    ProductData GetProductData();

    bool IsDeviceOnline();

    bool HasDeviceVersion();

    ClientIPC GetIPC();
}


public interface IProfile
{
    void InitProperty(int id, string name, object value, OnProfilePropertyChangedWithResponse<object> onValueChanged, OnProfileChanged onProfileChanged, bool bSharedProfile = false);
    void UninitProperty(int id, OnProfilePropertyChangedWithResponse<object> onValueChanged, OnProfileChanged onProfileChanged);
    int GetPropertyCount();
    /// <summary>
    /// By default no sender is passed, notification is not forced and profile data changes are
    /// notified, and callers override these per call.
    /// </summary>
    void SetProperty(int id, object value, object pSender = null, bool bForceNotify = false, bool bNotifyProfileDataChange = true);
    object GetProperty(int id);
    void Refresh();

    bool IsStarted();
}

public interface IHIDMessage
{
    void OnMessage(uint dataLength, nint data);
}

public static class GameCentricLightingProductType
{
    public const string NANOLEAF = "Nanoleaf";
}

/// <summary>
/// 设备状态
/// </summary>
public enum DeviceStatus
{
    OFFLINE, /// 设备离线
    ONLINE, /// 设备在线，未设置
    READY, /// 设备在线，并已经被设置
    FAILED /// 设备初始化失败
};

public enum DumpSource : uint
{
    APP,               // 0 APP
    SERVER,            // 1 SERVER
    APO,               // 2 APO
    APO_DEADLOCK,      // 3 APO crash due deadlock
    SOURCE_MAX,        // 4 just used to check the index is out of boundary.
};

public enum GameArtType
{
    NONE, // None
    PROCESS_ICON, // Get game art from process icon
    CACHE_LOGO, // Get game art from local cache
    CDN_IMAGE, // Get game art from Cloud CDN
}

public interface IIPCClient
{
    void OnMessage(nint msgBuf);
}

public interface IIPCService
{
    void OnMessage(QEIPC.Target client, nint msgBuf);
}

public interface ILogOutputListener
{
    void OutputLog();
}

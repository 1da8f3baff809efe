/*
 * Finds the temp folder of the user logged on to the first active session on the local machine. It
 * enumerates sessions with WTSEnumerateSessions and walks the returned native array. For the first
 * active session it gets the user token, turns it into a SID through WindowsIdentity, and reads
 * LOCALAPPDATA from that user's Volatile Environment key under HKEY_USERS, appending Temp. The
 * native array is freed and the token closed on the success path; any failure gives an empty
 * string.
 */
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;
using QEDebug;

namespace QECommon;

 internal static class UserPath
{    
    /// <summary>
    /// Member order matches the native enumeration, so the marshalled int maps to the right state.
    /// </summary>
    private enum WTS_CONNECTSTATE_CLASS:int
    {
      WTSActive,
      WTSConnected,
      WTSConnectQuery,
      WTSShadow,
      WTSDisconnected,
      WTSIdle,
      WTSListen,
      WTSReset,
      WTSDown,
      WTSInit
    }
    
    /// <summary>
    /// The field layout must match the native session record, because Marshal.SizeOf of this struct
    /// is used as the stride through the array.
    /// </summary>
    private struct WTS_SESSION_INFO
    {
      public uint SessionID;
      [MarshalAs(UnmanagedType.LPStr)] public string pWinStationName;
      public WTS_CONNECTSTATE_CLASS State;
    }
    
    public const int HM_FALSE = 0;
    public const int HM_TRUE = 1;
    
    [DllImport("wtsapi32.dll", SetLastError=true)]
    private static extern int WTSEnumerateSessions(
      IntPtr hServer,
      [MarshalAs(UnmanagedType.U4)] int Reserved,
      [MarshalAs(UnmanagedType.U4)] int Version,
      ref IntPtr ppSessionInfo,
      [MarshalAs(UnmanagedType.U4)] ref int pCount);
    
    [DllImport("wtsapi32.dll")]
    private static extern void WTSFreeMemory(IntPtr pMemory);
    
    [DllImport("wtsapi32.dll", SetLastError=true)]
    private static extern int WTSQueryUserToken(uint sessionId, out IntPtr Token);
    
    [DllImport("kernel32.dll", SetLastError=true)]
    private static extern int CloseHandle(IntPtr hObject);
    
    public static string GetTempPath()
    {
      IntPtr ppSessionInfo = IntPtr.Zero;
      int pCount = 0;
      
      string tempPath = string.Empty;

      // IntPtr.Zero selects the local server, and the API requires Reserved 0 and Version 1. A
      // nonzero return means success.
      if (WTSEnumerateSessions(IntPtr.Zero,0, 1,ref ppSessionInfo,ref pCount) != 0)
      {
        int dataSize = Marshal.SizeOf(typeof (WTS_SESSION_INFO));
        IntPtr currentSession = ppSessionInfo;
        for (int i = 0; i < pCount; ++i)
        {
          WTS_SESSION_INFO sessionInfo = (WTS_SESSION_INFO) Marshal.PtrToStructure(currentSession, typeof (WTS_SESSION_INFO));
          // Advances to the next array element by the size of one marshalled record.
          currentSession += dataSize;
          Log.Info($"Session ID: {sessionInfo.SessionID}, State: {sessionInfo.State}");
          if (sessionInfo.State == WTS_CONNECTSTATE_CLASS.WTSActive)
          {
            IntPtr tokenPtr;
            // WTSQueryUserToken succeeds only for a caller with the TCB privilege, such as a
            // LocalSystem service.
            if (WTSQueryUserToken(sessionInfo.SessionID, out tokenPtr) != 0)
            {
                try
                {
                    using (WindowsIdentity identity = new WindowsIdentity(tokenPtr))
                    {
                        if (identity.User != null)
                            tempPath = GetTempPathFromRegistry(identity.User.Value);
                        // Leaves the loop after the first active session even if the SID gives no
                        // path; the finally block still closes the token.
                        break;
                    }
                }
                finally
                {
                    CloseHandle(tokenPtr);
                }
            }

            // Reached only when the token query fails; no later active session is tried.
            Log.Info("Failed to get user token.");
            break;
          }
        }
        WTSFreeMemory(ppSessionInfo);

      }
      else
      {
        Log.Info("Failed to enumerate sessions.");
      }

      return tempPath;
    }

    private static string GetTempPathFromRegistry(string user)
    {
        // The SID string names the user's hive under HKEY_USERS. That hive and its Volatile
        // Environment key exist only while the user is logged on.
        string sidPath = user + @"\Volatile Environment";
        using (RegistryKey key = Registry.Users.OpenSubKey(sidPath))
        {
            if (key != null)
            {
                object localAppdata = key.GetValue("LOCALAPPDATA");
                if (localAppdata != null)
                {
               
                    // A value such as C:\Users\X\AppData\Local becomes
                    // C:\Users\X\AppData\Local\Temp.
                    return $@"{localAppdata}\Temp";
                }
            }
        }
      
        return "";
    }
}

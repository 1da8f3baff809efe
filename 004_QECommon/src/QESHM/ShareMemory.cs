using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using QEDebug;

namespace QESHM
{
    internal class API
    {
        public const int HM_TRUE = 1;
        public const int HM_FALSE = 0;

        private const string DLL_NAME = "ShareMemory";

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QESHMInitialize([MarshalAs(UnmanagedType.LPStr)] string logPath);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QESHMUninitialize();
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QESHMCreate(uint size, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QESHMOpen(uint size, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QESHMClose(IntPtr hMemory);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QESHMRead(IntPtr hMemory, IntPtr buffer, uint size);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern int QESHMWrite(IntPtr hMemory, IntPtr buffer, uint size);
    }

    public class Global
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Initialize(string logPath)
        {
            return API.QESHMInitialize(logPath) != API.HM_FALSE;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Uninitialize()
        {
            API.QESHMUninitialize();
        }
    }

    /// <summary>
    /// Named memory shared between processes: the service creates it, clients open it by name.
    /// </summary>
    public class ShareMemory
    {
        private IntPtr m_hMemory = IntPtr.Zero;
        private uint m_Size;

        public bool Create(uint size, string name)
        {
            QE.Verify(m_hMemory == IntPtr.Zero);
            m_hMemory = API.QESHMCreate(size, name);
            m_Size = size;
            return m_hMemory != IntPtr.Zero;
        }

        public bool Open(uint size, string name)
        {
            QE.Verify(m_hMemory == IntPtr.Zero);
            m_hMemory = API.QESHMOpen(size, name);
            m_Size = size;
            return m_hMemory != IntPtr.Zero;
        }

        public bool IsOpened()
        {
            return m_hMemory != IntPtr.Zero;
        }

        public void Close()
        {
            if (m_hMemory != IntPtr.Zero)
            {
                API.QESHMClose(m_hMemory);
                m_hMemory = IntPtr.Zero;
            }
        }

        public bool Read<T>(ref T value) where T : struct
        {
            QE.Verify(m_hMemory != IntPtr.Zero);
            IntPtr buffer = Marshal.AllocHGlobal((int)m_Size);
            bool bRead = API.QESHMRead(m_hMemory, buffer, m_Size) != API.HM_FALSE;
            if (bRead)
            {
                value = Marshal.PtrToStructure<T>(buffer);
            }
            Marshal.FreeHGlobal(buffer);
            return bRead;
        }

        public bool Write<T>(in T value) where T : struct
        {
            QE.Verify(m_hMemory != IntPtr.Zero);
            IntPtr buffer = Marshal.AllocHGlobal((int)m_Size);
            Marshal.StructureToPtr(value, buffer, false);
            bool bWritten = API.QESHMWrite(m_hMemory, buffer, m_Size) != API.HM_FALSE;
            Marshal.FreeHGlobal(buffer);
            return bWritten;
        }
    }
}

/*
 * Allows one running instance per lock path by opening that file with no sharing, and forwards a
 * later instance's command line to the instance that holds it. The first Attach keeps the lock
 * open and, if it is given a monitor, watches the companion .share file for writes. A later Attach
 * cannot open the lock, so it writes a header and its UTF-8 command line into .share and returns
 * false. On each change the owner reads the header, checks the magic value and passes the payload
 * to the monitor.
 */
#define QE_DEBUG_L1

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace QECommon {
    public class QESingleInstance {
        private const ulong MAGIC_NUMBER = 1704773088094711119UL;
        private static readonly int HEAD_LENGTH = Marshal.SizeOf<HEADER>();

        /// <summary>
        /// Pack = 1 makes the header 12 bytes, 8 for the magic value and 4 for the payload length.
        /// Writer and reader copy it as raw bytes, so they must agree on this layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        private struct HEADER {
            public ulong MagicNumber;
            public uint Size;
        }

        private FileStream m_pLockFileStream;
        private FileStream m_pShareFileStream;
        private FileSystemWatcher m_pFileSystemWatcher;
        private Action<byte[]> m_pMonitor;

        ~QESingleInstance() {
            Trace.Assert(m_pLockFileStream == null);
            Trace.Assert(m_pMonitor == null);
        }

        /// <summary>
        /// Returns true only when this process now owns the lock; false when another process holds
        /// it, the watcher could not start, or an open failed with IOException.
        /// </summary>
        public bool Attach(string path, Action<byte[]> pMonitor = null) {
            Trace.Assert(path.Length > 0);
            Trace.Assert(m_pLockFileStream == null);
            Trace.Assert(m_pMonitor == null);

            string sharePath = path + ".share";
            m_pMonitor = pMonitor;
            try {
                // FileShare.None makes an open of the same path from another process fail with
                // IOException, and that failure is what marks an instance as already running.
                m_pLockFileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                // The owner only reads .share but allows ReadWrite sharing, so a later instance
                // can open it for writing.
                m_pShareFileStream = new FileStream(sharePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
                if (m_pMonitor != null && !StartMonitorFile(sharePath)) {
                    m_pShareFileStream.Close();
                    m_pShareFileStream = null;
                    m_pLockFileStream.Close();
                    m_pLockFileStream = null;
                    m_pMonitor = null;
                    return false;
                }
                return true;
            } catch (IOException) {
                try {
                    // Example: arguments app and -x joined by a one-character newline give 6
                    // bytes, so Size is 6 and 18 bytes are written from offset 0. Any longer old
                    // content after them stays in the file, and Size lets the reader ignore it.
                    FileStream shareStream = new FileStream(sharePath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
                    string[] args = Environment.GetCommandLineArgs();
                    string commandLine = string.Join(Environment.NewLine, args);
                    byte[] data = Encoding.UTF8.GetBytes(commandLine);
                    HEADER header = new HEADER() { MagicNumber = MAGIC_NUMBER, Size = (uint)data.Length };
                    shareStream.Seek(0L, SeekOrigin.Begin);
                    shareStream.Write(MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref header, 1)));
                    shareStream.Write(data);
                    shareStream.Close();
                } catch (IOException) {
                }
                // The lock stream is non-null here only if the IOException came after the lock
                // opened, for example from opening .share.
                m_pLockFileStream?.Close();
                m_pLockFileStream = null;
                m_pMonitor = null;
                return false;
            }
        }

        /// <summary>
        /// Stops the watcher before closing the share stream, so no later change event reads a
        /// closed stream; a second call does nothing because the lock stream is already null.
        /// </summary>
        public void Detach() {
            if (m_pLockFileStream != null) {
                StopMonitorFile();
                if (m_pShareFileStream != null) {
                    m_pShareFileStream.Close();
                    m_pShareFileStream = null;
                }
                m_pLockFileStream.Close();
                m_pLockFileStream = null;
                m_pMonitor = null;
            }
        }

        /// <summary>
        /// Watches only last-write changes to this one file name; returns false on a null directory
        /// or on any setup exception, after disposing a partly built watcher.
        /// </summary>
        private bool StartMonitorFile(string filePath) {
            try {
                string directory = Path.GetDirectoryName(filePath);
                if (directory == null) {
                    return false;
                }
                Trace.Assert(m_pFileSystemWatcher == null);
                m_pFileSystemWatcher = new FileSystemWatcher() {
                    Path = directory,
                    Filter = Path.GetFileName(filePath),
                    NotifyFilter = NotifyFilters.LastWrite
                };
                m_pFileSystemWatcher.Changed += OnFileChanged;
                m_pFileSystemWatcher.EnableRaisingEvents = true;
            } catch (Exception) {
                if (m_pFileSystemWatcher != null) {
                    m_pFileSystemWatcher.EnableRaisingEvents = false;
                    m_pFileSystemWatcher.Changed -= OnFileChanged;
                    m_pFileSystemWatcher.Dispose();
                    m_pFileSystemWatcher = null;
                }
                return false;
            }
            return true;
        }

        private void StopMonitorFile() {
            if (m_pFileSystemWatcher != null) {
                m_pFileSystemWatcher.EnableRaisingEvents = false;
                m_pFileSystemWatcher.Changed -= OnFileChanged;
                m_pFileSystemWatcher.Dispose();
                m_pFileSystemWatcher = null;
            }
        }

        /// <summary>
        /// Rereads from offset 0 on every event. A file too short for the header or payload makes
        /// ReadAtLeast throw EndOfStreamException, and the event is then dropped, like one whose
        /// magic value does not match.
        /// </summary>
        private void OnFileChanged(object sender, FileSystemEventArgs e) {
            try {
                Trace.Assert(m_pShareFileStream != null);
                m_pShareFileStream.Seek(0L, SeekOrigin.Begin);
                HEADER header = default(HEADER);
                m_pShareFileStream.ReadAtLeast(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref header, 1)), HEAD_LENGTH, true);
                if (header.MagicNumber != MAGIC_NUMBER) {
                    return;
                }
                byte[] data = new byte[(int)header.Size];
                m_pShareFileStream.ReadAtLeast(data, data.Length, true);
                m_pShareFileStream.Flush();
                Trace.Assert(m_pMonitor != null);
                m_pMonitor.Invoke(data);
            } catch (Exception) {
            }
        }
    }
}

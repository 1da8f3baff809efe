/*
 * Unpacks a firmware package file. It reads the whole file, validates a fixed header and walks a
 * table of firmware descriptors, checking each blob's CRC. Each recognized blob is written to its
 * own file beside the package, and its path, checksum and version go into the matching
 * caller-supplied chip entry. The constructor fixes the expected product name and the map from
 * firmware type to output name parts. Validation and write failures are logged and returned as
 * false. The define keeps this file's Log.Error and Log.Warning calls compiled.
 */
#define QE_DEBUG_L1

using System.Runtime.InteropServices;
using QECommon;
using QEDebug;

namespace QEQFP
{
    public class Unpackage
    {
        protected readonly string m_PorductName;
        /// <summary>
        /// Keys are the firmware types to extract; Count is the minimum number of descriptors a
        /// package must declare.
        /// </summary>
        protected readonly Dictionary<FirmwareTypeValue, CHIP_NAME_CONFIG> m_ChipFileNames;

        public Unpackage(string productQFPName, Dictionary<FirmwareTypeValue, CHIP_NAME_CONFIG> ChipFileNames)
        {
            m_PorductName = productQFPName;
            m_ChipFileNames = ChipFileNames;
        }

        /// <summary>
        /// Returns true only after every descriptor passes its checks. Chip entries and blob files
        /// written before a later failure keep their new contents. File.ReadAllBytes runs outside
        /// the try, so a missing or unreadable package throws to the caller.
        /// </summary>
        public bool UnpackFile(string filePath, ref QECommon.FOTA.CHIP_INFO[] chipsInfo)
        {
            // read QFP file
            byte[] content = File.ReadAllBytes(filePath);

            // Rejects files too short to hold the header before any bytes are marshaled from it.
            if (content.Length < Marshal.SizeOf(typeof(FIRMWARE_FILE_HEADER)))
            {
                Log.Error("File size invalid");
                return false;
            }

            // malloc memory for file header
            IntPtr unmanagedPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FIRMWARE_FILE_HEADER)));
            // Copies the header bytes into unmanaged memory and marshals them back, so the
            // struct's declared layout decides how bytes map to fields. The buffer is freed
            // immediately.
            Marshal.Copy(content, 0, unmanagedPointer, Marshal.SizeOf(typeof(FIRMWARE_FILE_HEADER)));
            FIRMWARE_FILE_HEADER header = Marshal.PtrToStructure<FIRMWARE_FILE_HEADER>(unmanagedPointer);
            Marshal.FreeHGlobal(unmanagedPointer);

            // verify file size
            if (header.Size > content.Length)
            {
                Log.Error("File size invalid");
                return false;
            }

            // verify magic number
            if (header.MagicNumber[0] != 'H' || header.MagicNumber[1] != 'U' || header.MagicNumber[2] != 'I' || header.MagicNumber[3] != ' ')
            {
                Log.Error("Magic invalid");
                return false;
            }

            // verify CRC of file whole body
            if (header.Checksum != UtilEncrypt.CRC32(content, Marshal.SizeOf(typeof(FIRMWARE_FILE_HEADER)), (int)header.Size - Marshal.SizeOf(typeof(FIRMWARE_FILE_HEADER))))
            {
                Log.Error("File crc invalid");
                return false;
            }

            // verify firmware table offset
            if (header.FirmwareTableOffset < Marshal.SizeOf(typeof(FIRMWARE_FILE_HEADER)))
            {
                Log.Error("firmware_table_offset invalid");
                return false;
            }

            // verify product name
            if (header.ProductName != m_PorductName)
            {
                Log.Error("Product invalid");
                return false;
            }

            // verify firmware count
            if (header.FirmwareCount < m_ChipFileNames.Count)
            {
                Log.Error("Firmware count invalid");
                return false;
            }

            // Parse firmware content
            int table = (int)header.FirmwareTableOffset;
            // Blob data may begin only after the descriptor table. For example, a table at offset
            // 100 holding 3 descriptors of 32 bytes puts the first allowed location at 196.
            int firmDataOffset = table + (int)header.FirmwareCount * Marshal.SizeOf(typeof(FRIMWARE_DESCRIPTOR));
            string fileName;
            // One buffer is reused for every descriptor and freed on each exit path.
            IntPtr unmanagedFwDescPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FRIMWARE_DESCRIPTOR)));
            FileStream? fs = null;
            try
            {
                for (int i = 0; i < header.FirmwareCount; i++)
                {
                    // If the table runs past the end of the file, Marshal.Copy throws and the
                    // catch returns false.
                    Marshal.Copy(content, table, unmanagedFwDescPointer, Marshal.SizeOf(typeof(FRIMWARE_DESCRIPTOR)));
                    FRIMWARE_DESCRIPTOR desc = Marshal.PtrToStructure<FRIMWARE_DESCRIPTOR>(unmanagedFwDescPointer);
                    table += Marshal.SizeOf(typeof(FRIMWARE_DESCRIPTOR));
                    // Each blob must start at or after the end of the previous one and lie inside
                    // the file. The size test subtracts rather than adding Location + Size, so the
                    // uint sum cannot wrap.
                    if (desc.Location < firmDataOffset
                        || desc.Location > (uint)content.Length
                        || desc.Size > (uint)content.Length - desc.Location)
                    {
                        Log.Error($"Parse QFP file error, firmware location invalid. Product={header.ProductName}, Type={desc.Type}");
                        Marshal.FreeHGlobal(unmanagedFwDescPointer);
                        return false;
                    }
                    // Advanced before the type lookup, so skipped types still limit where the next
                    // blob may start.
                    firmDataOffset = (int)(desc.Location + desc.Size);

                    // Ignore invalid type
                    if (!m_ChipFileNames.TryGetValue((FirmwareTypeValue)desc.Type, out CHIP_NAME_CONFIG config))
                    {
                        Log.Warning($"Parse QFP file warning. Product={header.ProductName}, Type={desc.Type}");
                        continue;
                    }

                    // verify
                    if (desc.Type == 2)
                    {
                        if (desc.Checksum != UtilEncrypt.CRC16(content, (int)desc.Location, (int)desc.Size))
                        {
                            Log.Error($"Parse QFP file error, CRC verify failed. Product={header.ProductName}, Type={desc.Type}");
                            Marshal.FreeHGlobal(unmanagedFwDescPointer);
                            return false;
                        }
                    }
                    else
                    {
                        if (desc.Checksum != UtilEncrypt.CRC32(content, (int)desc.Location, (int)desc.Size))
                        {
                            Log.Error($"Parse QFP file error, CRC verify failed. Product={header.ProductName}, Type={desc.Type}");
                            Marshal.FreeHGlobal(unmanagedFwDescPointer);
                            return false;
                        }
                    }


                    // The output goes in the package's directory, named from the configured
                    // BinaryName and Suffix. FileMode.Create overwrites any existing file.
                    fileName = $"{Path.GetDirectoryName(filePath)}{Path.DirectorySeparatorChar}dradetia_qh_fw_{config.BinaryName}.{config.Suffix}";
                    fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                    fs.Write(content, (int)desc.Location, (int)desc.Size);

                    // update chips file name
                    for (int j = 0; j < chipsInfo.Length; j++)
                    {
                        // The element is read into a local, changed and stored back, so the array
                        // holds the new values even if CHIP_INFO is a value type.
                        var chipInfo = chipsInfo[j];
                        if ((uint)chipInfo.eChipID == desc.Type)
                        {
                            chipInfo.FilePath = fileName;
                            chipInfo.CheckSum = desc.Checksum;
                            chipInfo.Version = desc.Version;
                            chipsInfo[j] = chipInfo;
                            break;
                        }
                    }

                    fs.Close();
                    // Cleared so the catch does not close this stream a second time.
                    fs = null;
                }
            }
            catch (Exception ex)
            {
                // Releases an output stream left open when an exception interrupts writing.
                fs?.Close();
                Marshal.FreeHGlobal(unmanagedFwDescPointer);
                Log.Error($"error: {ex.Message}");
                return false;
            }

            // Free
            Marshal.FreeHGlobal(unmanagedFwDescPointer);
            return true;
        }
    }
}

using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QECommon
{
    /// <summary>
    /// Hashes and checksums of files, texts and firmware packages.
    /// </summary>
    public static partial class UtilEncrypt
    {
        public static string ComputeSHA256(string filePath)
        {
            using FileStream stream = File.OpenRead(filePath);
            return Convert.ToHexStringLower(SHA256.HashData(stream));
        }

        public static string TextSHA256(string text)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        // CRC-32 (IEEE 802.3, reflected 0xEDB88320)
        public static uint CRC32(byte[] data, int offset, int length)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        // CRC-16 (reflected 0xA001)
        public static ushort CRC16(byte[] data, int offset, int length)
        {
            ushort crc = 0;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }
    }
}

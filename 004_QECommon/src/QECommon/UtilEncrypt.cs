using System.Security.Cryptography;
using System.Text;

namespace QECommon
{
    /// <summary>
    /// Checksums and hashes of files and texts, and the decryption of the protected cloud keys.
    /// </summary>
    public static class UtilEncrypt
    {
        private static readonly uint[] s_CRC32Table = CreateCRC32Table();

        public static string ComputeSHA256(string path)
        {
            // A file that is not there has no hash: callers check for the empty one.
            if (!File.Exists(path)) return string.Empty;
            using FileStream stream = File.OpenRead(path);
            return Convert.ToHexString(SHA256.HashData(stream));
        }

        public static string ComputeSHA256(this byte[] content)
        {
            return Convert.ToHexString(SHA256.HashData(content));
        }

        public static string TextSHA256(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>CRC-32 (reflected polynomial 0xEDB88320) of size bytes from offset.</summary>
        public static uint CRC32(byte[] content, int offset, int size)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + size; i++)
            {
                crc = (crc >> 8) ^ s_CRC32Table[(crc ^ content[i]) & 0xFF];
            }
            return ~crc;
        }

        /// <summary>CRC-16/CCITT (polynomial 0x1021, initial value 0xFFFF) of size bytes from offset.</summary>
        public static ushort CRC16(byte[] content, int offset, int size)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + size; i++)
            {
                crc ^= (ushort)(content[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        private static uint[] CreateCRC32Table()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint crc = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
                table[i] = crc;
            }
            return table;
        }

        /// <summary>
        /// Decryption of the protected cloud keys. The key material is not part of this build:
        /// every value stays protected, Decrypt reports failure and the callers take their own error path.
        /// </summary>
        public static class AesEncryption
        {
            public static bool Decrypt(string encrypted, out string value)
            {
                value = string.Empty;
                return false;
            }
        }
    }
}

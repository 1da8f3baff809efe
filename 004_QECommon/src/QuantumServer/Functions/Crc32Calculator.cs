/*
 * Computes a file's CRC-32 with the reflected polynomial 0xEDB88320. A 256-entry table is built
 * from eight shift steps per byte value, and then the file is folded in one byte per table lookup.
 */
using System.IO;

namespace QuantumServer.Functions
{
    public class Crc32Calculator
    {
        private readonly uint[] crcTable = new uint[256];


        public Crc32Calculator()
        {
            uint polynomial = 0xEDB88320;
            for (uint i = 0; i < 256; i++)
            {
                uint crc = i;
                for (int j = 8; j > 0; j--)
                {
                    if ((crc & 1) == 1)
                        crc = (crc >> 1) ^ polynomial;
                    else
                        crc >>= 1;
                }
                crcTable[i] = crc;
            }
        }



        public uint GetCRC32HashFromFile(string filepath)
        {
            uint[] crcTable = new uint[256];
            uint polynomial = 0xEDB88320;
            for (uint i = 0; i < 256; i++)
            {
                // Example: i = 128 shifts down to 1 after seven rounds, and the eighth round gives
                // 0xEDB88320.
                uint crc = i;
                for (int j = 8; j > 0; j--)
                {
                    if ((crc & 1) == 1)
                        crc = (crc >> 1) ^ polynomial;
                    else
                        crc >>= 1;
                }
                crcTable[i] = crc;
            }

            uint calculatedCrcInputFile = 0xFFFFFFFF;
            using FileStream fs = File.OpenRead(filepath);
            // Each byte is XORed with the register's low byte to pick a table entry, and that
            // entry is XORed into the register shifted right by eight.
            for (int i = 0; i < fs.Length; i++)
                calculatedCrcInputFile = (calculatedCrcInputFile >> 8) ^ crcTable[fs.ReadByte() ^ (byte)calculatedCrcInputFile];

            // The final inversion means an empty file returns 0.
            return ~calculatedCrcInputFile;
        }
    }


}

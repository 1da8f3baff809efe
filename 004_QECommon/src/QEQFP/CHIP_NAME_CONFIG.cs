/*
 * Binary name and suffix strings for a chip configuration.
 */
using System;

namespace QEQFP
{
    public struct CHIP_NAME_CONFIG
    {
        public String BinaryName;
        public String Suffix;
    }
}

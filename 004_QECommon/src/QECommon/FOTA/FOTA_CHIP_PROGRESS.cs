/*
 * Pairs a chip ID with that chip's progress as a float.
 */
namespace QECommon.FOTA
{
    public struct FOTA_CHIP_PROGRESS
    {
        public QEQFP.FirmwareTypeValue eChipID;
        public float Progress;
    }
}

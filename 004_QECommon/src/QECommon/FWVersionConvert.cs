namespace QECommon
{
    /// <summary>
    /// A firmware version as one comparable number, the form FIRMWARE_VERSION.MaxVersion gives.
    /// </summary>
    public static class FWVersionConvert
    {
        public static int GetVersion(byte major, byte minor, byte revision)
        {
            return (major << 16) | (minor << 8) | revision;
        }
    }
}

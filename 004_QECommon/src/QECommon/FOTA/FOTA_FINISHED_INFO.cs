namespace QECommon.FOTA
{
    /// <summary>
    /// The updater's result: how many chips were flashed, or how many count as faulty.
    /// </summary>
    public struct FOTA_FINISHED_INFO
    {
        public ushort Successful;
        public ushort Faults;
    }
}

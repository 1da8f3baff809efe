/*
 * Holds constants for SW and FW updates: the OS type string, base address lists built through
 * QEACCOUNT.CloudServer.Urls, and the directory and file name of each update description.
 */
namespace QECommon
{
    public class SwUpdateConfig
    {
        public const string OS_TYPE = "windows_x64";
        /// <summary>
        /// The upgrade and installer lists are built from the same three base addresses.
        /// </summary>
        public static readonly string[] UPDATE_UPGRADE_URL = QEACCOUNT.CloudServer.Urls(new[]
        {
            "https://storage.vendor.example/quantum_platform/",
            "https://storage-stage.vendor.example/quantum_platform/",
	        "https://cdn.vendor.example/quantum_platform/"
        });
        public static readonly string[] UPDATE_INSTALLER_URL = QEACCOUNT.CloudServer.Urls(new[]
        {
            "https://storage.vendor.example/quantum_platform/",
            "https://storage-stage.vendor.example/quantum_platform/",
	        "https://cdn.vendor.example/quantum_platform/"
        });

        /// <summary>
        /// Each directory and file-name pair names one description file, one for SW updates and one
        /// for FW updates.
        /// </summary>
        public static readonly string SW_UPDATE_DESCRIPTION_DIRECTORY = "sota";
        public static readonly string SW_UPDATE_DESCRIPTION_FILENAME = "sota_config.json";
        public static readonly string FW_UPDATE_DESCRIPTION_DIRECTORY = "fota";
        public static readonly string FW_UPDATE_DESCRIPTION_FILENAME = "fota_config.json";
    }
}

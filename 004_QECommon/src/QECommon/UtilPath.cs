/*
 * Builds the application's folder and file paths from a few roots. The roots are the per-user
 * roaming application data folder, a service data root (QE_SERVICE_DATA_ROOT if set, else the
 * machine-wide common application data folder) and the process temp folder. Most folder getters
 * create the folder on demand so callers can write right away, and file getters derive from them.
 * Game detection files live under the service root, the game cache under per-user data, and logs
 * and dumps share a folder in temp. The calibration and HX3D getters only build paths and create
 * nothing.
 */
using System.Diagnostics;
using QEDebug;

namespace QECommon;

internal static class UtilPath
{
	public const string PROJECT_FOLDER_NAME = "QuantumENGINE";
	public const string IPC_SERVICE_APP_PATH = "QE_SERVICE_APP";
	public const string IPC_RC_CONNECTION_PATH = "QE_RC_CONNECTION";
	public const string IPC_GAME_CENTRIC_LIGHTING_PATH = "QE_GAME_CENTRIC_LIGHTING_PRODUCT_MANAGEMENT";
	public const string GAME_DETECTION_FOLDER_NAME = "GameDetection";
	public const string GAME_DETECTION_FILE_NAME = "GameDetection.ini";
	public const string GAME_DETECTION_CLOUD_CONFIG_FILE_NAME = "GameDetectionCloudConfig.ini";
	public const string GAME_DETECTION_CLOUD_PRESETS_FILE_NAME = "GameDetectionCloudPresets.json";
	public const string GAME_DETECTION_GAME_CACHE_FOLDER_NAME = "GameDetectionCache";

	public static string GetAppDataFolder()
	{
		// ApplicationData is the roaming per-user folder, so each user gets a separate copy.
		string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
			PROJECT_FOLDER_NAME);
		if (!Directory.Exists(folder))
		{
			Directory.CreateDirectory(folder);
		}

		return folder;
	}

	public static string GetServiceDataFolder()
	{
		// The environment variable overrides the machine-wide CommonApplicationData root. A
		// service and a user process may resolve different users' folders, but this root stays the
		// same for both.
		string folder = Path.Combine(Environment.GetEnvironmentVariable("QE_SERVICE_DATA_ROOT") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
			PROJECT_FOLDER_NAME);
		if (!Directory.Exists(folder))
		{
			Directory.CreateDirectory(folder);
		}

		return folder;
	}
	
	public static string GetTempDataFolder()
	{
		// Path.GetTempPath follows the TMP/TEMP environment of the current process, so the result
		// depends on the account running it.
		string path = Path.GetTempPath();
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}

		return path;
	}

	public static string GetLogFolder()
	{
		string folder = Path.Combine(GetTempDataFolder(), PROJECT_FOLDER_NAME);
		if (!Directory.Exists(folder))
		{
			Directory.CreateDirectory(folder);
		}

		return folder;
	}

	public static string GetDumpFolder()
	{
		// Crash dumps are written to the same folder as logs.
		return GetLogFolder();
	}

	public static string GetGameDetectionDataFolder()
	{
		string folder = Path.Combine(GetServiceDataFolder(), GAME_DETECTION_FOLDER_NAME);
		if (!Directory.Exists(folder))
		{
			Directory.CreateDirectory(folder);
		}

		return folder;
	}

	public static string GetGameDetectionIniPath()
	{
		return Path.Combine(GetGameDetectionDataFolder(), GAME_DETECTION_FILE_NAME);
	}

	public static string GetGameDetectionCloudConfigPath()
	{
		return Path.Combine(GetGameDetectionDataFolder(), GAME_DETECTION_CLOUD_CONFIG_FILE_NAME);
	}

	public static string GetGameDetectionCloudPresetsPath()
	{
		return Path.Combine(GetGameDetectionDataFolder(), GAME_DETECTION_CLOUD_PRESETS_FILE_NAME);
	}

	public static string GetGameDetectionGameCacheFolder()
	{
		// Unlike the other game detection data, the cache sits under the per-user folder, not the
		// service root.
		string folder = Path.Combine(GetAppDataFolder(), GAME_DETECTION_GAME_CACHE_FOLDER_NAME);
		if (!Directory.Exists(folder))
		{
			Directory.CreateDirectory(folder);
		}

		return folder;
	}

	public static string GetGameDetectionGameCachePath()
	{
		// The cache path is the folder itself; no file name is appended.
		return GetGameDetectionGameCacheFolder();
	}
	
	public static string GetGameCentricLightingDataFolder()
	{
		string folder = Path.Combine(GetServiceDataFolder(), "GameCentricLighting");
		if (!Directory.Exists(folder))
		{
			Directory.CreateDirectory(folder);
		}

		return folder;
	}

	public static string GetGameCentricLightingConfigPath()
	{

        return Path.Combine(GetGameCentricLightingDataFolder(), "GameCentricLightingConfig.json");
	}

	public static string GetGameCentricLightingProductDataFolder(string productId)
	{
		// productId is used as a path segment; if it is a rooted path, Path.Combine returns it
		// alone and the folder is created there.
		string folder = Path.Combine(GetGameCentricLightingDataFolder(), productId);
		if (!Directory.Exists(folder))
		{
            Directory.CreateDirectory(folder);
        }

		return folder;
	}
	

	

	public static void DeleteDirectory(string path)
	{
		DirectoryInfo dirInfo = new DirectoryInfo(path);
		if (dirInfo.Exists)
		{
			// Subdirectories are removed recursively first; the final recursive delete then
			// removes the root's own files and the root itself.
			var dirs = dirInfo.GetDirectories();
			foreach (var dir in dirs)
			{
				dir.Delete(true);
			}

			dirInfo.Delete(true);
		}
	}

	public static string GetFirmwarePackagePath(string fileName)
	{
		return Path.Combine(GetTempDataFolder(), fileName);
	}

	public static string GetHX3DFolder()
	{
		// This default under the system directory is used unless the registry supplies a folder.
		string path = Path.Combine(Environment.SystemDirectory, "DRADETIAQuantumENGINE\\apo");
		var key = Microsoft.Win32.Registry.LocalMachine?.OpenSubKey(@"SOFTWARE\DRADETIA\HX3D");
		if (key != null)
		{
			// Only a string SettingsDir value overrides the default; a missing key, a missing
			// value or a non-string value keeps it.
			if (key.GetValue("SettingsDir") is string path2)
			{
				path = path2;
			}
		}
		return path;
	}

	public static string GetHX3DPath(string fileName)
	{
		return Path.Combine(GetHX3DFolder(), fileName);
	}

	public static string GetCalFileFolder()
	{
		// The folder is not created here, unlike the app data folder it is built on.
		return Path.Combine(GetAppDataFolder(), "CalibrationData");
	}

	public static string GetCalTempDataFolder()
	{
		// Equals the log folder plus CalibrationData; it is not created here either.
		return Path.Combine(Path.Combine(GetTempDataFolder(), PROJECT_FOLDER_NAME), "CalibrationData");
	}

	public static string GetCalFilePath()
	{
		// The stamp is local time to the second, so two calls within the same second return the
		// same file name.
		return Path.Combine(GetCalFileFolder(),
			$"CalibrationData_{DateTime.Now.ToString("yyyyMMddHHmmss")}.cal");
	}

	public static string GetCurrentProcessFolder()
	{
		// BaseDirectory ends with a separator, so GetDirectoryName only strips it and yields the
		// base folder itself.
		var path = Path.GetDirectoryName(AppContext.BaseDirectory);
		QE.Verify(path != null);
		return path;
	}

	public static string GetDumpUploaderPath()
	{
		return Path.Combine(GetCurrentProcessFolder(), "QECrashDumpTransfer.exe");
	}
}

/*
 * Keeps the local settings in a JSON file. Load gives a new, empty config when the file is missing
 * or its JSON reads as null. Save creates the folder first when the path names one, then
 * overwrites the whole file.
 */
using System.Text.Json;

namespace vPOSRetailLibrary.CoreLibrary
{
	/// <summary>
	/// The local settings, kept as JSON in AppConfig.json under vPosRetailCore.BasicPath.
	/// </summary>
	internal class AppConfig
	{
		public static string ConfigPath { get; } = vPosRetailCore.BasicPath + "AppConfig.json";

		public DeviceStatus? device { get; set; }

		public static AppConfig Load()
		{
			if (!File.Exists(ConfigPath)) { return new AppConfig(); }
			return JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(ConfigPath)) ?? new AppConfig();
		}

		public static void Save(AppConfig config)
		{
			var dir = Path.GetDirectoryName(ConfigPath);
			if (!string.IsNullOrEmpty(dir)) { Directory.CreateDirectory(dir); }
			File.WriteAllText(ConfigPath, JsonSerializer.Serialize(config));
		}
	}
}

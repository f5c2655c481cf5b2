/*
 * Per-user settings held by ApplicationSettingsBase: each property reads and writes the indexer
 * entry of the same name, which returns the attribute default until a value is saved. Default is
 * one instance wrapped by Synchronized, so every caller shares it and access from several threads
 * is serialized.
 */
using System.Configuration;

namespace belvezo.Properties
{
	/// <summary>
	/// User settings: the wall size, the UI language ("system" follows Windows) and the extra program folders,
	/// separated by ';'.
	/// </summary>
	public sealed class Settings : ApplicationSettingsBase
	{
		public static Settings Default { get; } = (Settings)Synchronized(new Settings());

		[UserScopedSetting]
		[DefaultSettingValue("8")]
		public int DefaultMeltaTroWidth
		{
			// The key must match the property name, because ApplicationSettingsBase finds the
			// setting by that name and throws when it is absent.
			get { return (int)this["DefaultMeltaTroWidth"]; }
			set { this["DefaultMeltaTroWidth"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("8")]
		public int DefaultMeltaTroHeight
		{
			get { return (int)this["DefaultMeltaTroHeight"]; }
			set { this["DefaultMeltaTroHeight"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("system")]
		public string AppLanguage
		{
			get { return (string)this["AppLanguage"]; }
			set { this["AppLanguage"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string AdditionalProgramSearchPath
		{
			get { return (string)this["AdditionalProgramSearchPath"]; }
			set { this["AdditionalProgramSearchPath"] = value; }
		}
	}
}

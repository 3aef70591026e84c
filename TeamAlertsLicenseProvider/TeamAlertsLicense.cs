namespace TeamAlertsLicenseProvider
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Management;

	public partial class TeamAlertsLicFileProvider
	{
		/// <summary>
		/// Reads the licence key from "&lt;type's full name&gt;.lic" beside the type's assembly. No file, or a
		/// key that IsKeyValid refuses, gives no licence, or a LicenseException when allowExceptions is set.
		/// </summary>
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			string folder = Path.GetDirectoryName(new Uri(type.Assembly.CodeBase).LocalPath);
			string licenseFile = Path.Combine(folder, type.FullName + ".lic");
			string key = File.Exists(licenseFile) ? File.ReadAllText(licenseFile).Trim() : null;
			if (IsKeyValid(key))
				return new TeamAlertsLicense(key);
			if (allowExceptions)
				throw new LicenseException(type, instance);
			return null;
		}

		/// <summary>
		/// This machine's value of a WMI class's property; empty where the machine does not have it.
		/// </summary>
		private string 兩(string className, string propertyName)
		{
			try
			{
				foreach (ManagementObject item in new ManagementClass(className).GetInstances())
					return Convert.ToString(item[propertyName]);
			}
			catch (Exception)
			{
			}
			return "";
		}
	}

	internal partial class TeamAlertsLicense
	{
		private string 公;
	}
}

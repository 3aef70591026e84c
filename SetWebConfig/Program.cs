/*
 * Rewrites settings in a web.config from command-line arguments. The first argument locates the
 * configuration and the second names the SQL Server put into the TfsIntegrationConnectionString
 * entry. When more arguments follow, the next four fill the mail sender, SMTP server, SMTP user
 * and SMTP password app settings. The file is saved only after every edit succeeds.
 */
using System;
using System.Configuration;
using System.Web.Configuration;

namespace SetWebConfig
{
	class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			// Stays -1 unless every step through the save completes, so any caught exception makes
			// the process exit with -1.
			int result = -1;

			try
			{
                bool bOk;

				bOk = (args.Length >= 2);
				if (!bOk) throw new ArgumentNullException("No valid arguments");

				string webConfigPath = args[0];
				string sqlServerName = args[1];

				Configuration config = WebConfigurationManager.OpenWebConfiguration(webConfigPath);

				ConnectionStringsSection connectionStringsSection = config.ConnectionStrings;
				// The entry must already exist in the file, because the code assigns to the
				// looked-up item directly.
				connectionStringsSection.ConnectionStrings["TfsIntegrationConnectionString"].ConnectionString =
					string.Format("Data Source={0};Initial Catalog=TfsIntegration;Integrated Security=True",
					sqlServerName);

                bOk = (args.Length > 2);
                if (bOk)
                {
                    string fromAddress = args[2];
                    string smtpServer = args[3];
                    string smtpUser = args[4];
                    string smtpPassword = args[5];
                    AppSettingsSection appSettingsSection = config.AppSettings;

                    KeyValueConfigurationElement keyValue = appSettingsSection.Settings["MailAddressFrom"];
                    keyValue.Value = fromAddress;
                    keyValue = appSettingsSection.Settings["SMTPServer"];
                    keyValue.Value = smtpServer;
                    keyValue = appSettingsSection.Settings["SMTPUser"];
                    keyValue.Value = smtpUser;
                    keyValue = appSettingsSection.Settings["SMTPPassword"];
                    keyValue.Value = smtpPassword;
                }

                // Modified mode writes only the changed settings back to the file.
                config.Save(ConfigurationSaveMode.Modified);
				result = 1;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}

			return result;
		}
	}
}

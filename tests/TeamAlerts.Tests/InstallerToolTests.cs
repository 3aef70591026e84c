/*
 * Runs each installer executable inside this test's application domain and asserts on the integer
 * it returns. Some tests also check the files a tool wrote. NewFolder gives every caller a fresh
 * temporary folder. NewMetabase writes a small metabase XML and points the IIS_METABASE
 * environment variable at it before the virtual-directory tools run. NewSite seeds a web.config
 * from the repository's web folder or from given text. SetWebConfig is reached through IisHost,
 * which takes the site folder and the tool path ahead of the tool's own arguments.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

// The five installer tools, each run through its own entry point as the installer runs it.
public class InstallerToolTests
{
    /// <summary>
    /// The tool executables are looked up in this folder. Repository paths are built from it by
    /// climbing five levels.
    /// </summary>
    internal static string Bin { get { return AppDomain.CurrentDomain.BaseDirectory; } }

    internal static int Run(string tool, params string[] args)
    {
        // ExecuteAssembly runs the tool's entry point in the current process and returns its exit
        // code, so environment variables set here, such as IIS_METABASE, are visible to the tool.
        return AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(Bin, tool + ".exe"), args);
    }

    internal static string NewFolder()
    {
        // A GUID in N format (32 hex digits, no dashes) keeps repeated runs from sharing a folder.
        string folder = Path.Combine(Path.GetTempPath(), "ta-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void CheckRegExpReportsMatchAndNoMatch()
    {
        // The return code is 1 when the text matches the pattern and -1 when it does not.
        Assert.Equal(1, Run("CheckRegExp", "user@example.org", @"^\w+@\w+\.\w+$"));
        Assert.Equal(-1, Run("CheckRegExp", "not an address", @"^\w+@\w+\.\w+$"));
    }

    [Fact]
    public void CheckRegExpErrorPaths()
    {
        // An unparsable pattern (an unclosed group) gives -2, and a missing pattern argument gives
        // 0.
        Assert.Equal(-2, Run("CheckRegExp", "text", "(unclosed"));
        Assert.Equal(0, Run("CheckRegExp", "text"));
    }

    private static string NewMetabase(bool withRoot)
    {
        string file = Path.Combine(NewFolder(), "metabase.xml");
        // With withRoot false, the server entry under W3SVC has no Root child, which
        // CreateVirtualDir reports as -1.
        File.WriteAllText(file, "<metabase><entry name=\"W3SVC\" class=\"IIsWebService\"><entry name=\"1\" class=\"IIsWebServer\">"
            + (withRoot ? "<entry name=\"Root\" class=\"IIsWebVirtualDir\" />" : "") + "</entry></entry></metabase>");
        // The variable is process-wide, so the latest call decides which file every later tool run
        // edits.
        Environment.SetEnvironmentVariable("IIS_METABASE", file);
        return file;
    }

    private static XmlElement VirtualDir(string metabase, string name)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(metabase);
        // Returns null when no entry of that name sits under Root, which is how deletion is
        // checked. The name is pasted into a quoted XPath literal, so it must not contain an
        // apostrophe.
        return (XmlElement)doc.SelectSingleNode("//entry[@name='Root']/entry[@name='" + name + "']");
    }

    [Fact]
    public void CreateVirtualDirThenDeleteIt()
    {
        string metabase = NewMetabase(true);
        Assert.Equal(1, Run("CreateVirtualDir", "TeamAlerts", "/srv/teamalerts"));
        XmlElement vdir = VirtualDir(metabase, "TeamAlerts");
        Assert.Equal("IIsWebVirtualDir", vdir.GetAttribute("class"));
        Assert.Equal("/srv/teamalerts", vdir.SelectSingleNode("property[@name='Path']").InnerText);
        // AppRoot is the metabase path /LM/W3SVC/1/Root followed by the directory name.
        Assert.Equal("/LM/W3SVC/1/Root/TeamAlerts", vdir.SelectSingleNode("property[@name='AppRoot']").InnerText);
        Assert.Equal("default.aspx", vdir.SelectSingleNode("property[@name='DefaultDoc']").InnerText);

        Assert.Equal(1, Run("DeleteVirtualDir", "TeamAlerts"));
        Assert.Null(VirtualDir(metabase, "TeamAlerts"));
    }

    [Fact]
    public void CreateVirtualDirErrorPaths()
    {
        // With the path argument missing, the tool returns 0.
        Assert.Equal(0, Run("CreateVirtualDir", "TeamAlerts"));
        NewMetabase(false);
        Assert.Equal(-1, Run("CreateVirtualDir", "TeamAlerts", "/srv/teamalerts"));
        NewMetabase(true);
        Assert.Equal(1, Run("CreateVirtualDir", "TeamAlerts", "/srv/teamalerts"));
        // Creating the same name again, even with another path, gives -2 rather than overwriting.
        Assert.Equal(-2, Run("CreateVirtualDir", "TeamAlerts", "/srv/other"));
    }

    [Fact]
    public void DeleteVirtualDirErrorPaths()
    {
        NewMetabase(true);
        // Deleting a name not present under Root gives -1, and giving no name gives 0.
        Assert.Equal(-1, Run("DeleteVirtualDir", "NoSuchDir"));
        Assert.Equal(0, Run("DeleteVirtualDir"));
    }

    [Fact]
    public void ExecuteScriptRunsStatementsInOneTransaction()
    {
        string server = NewFolder();
        string script = Path.Combine(server, "schema.sql");
        File.WriteAllText(script, "CREATE TABLE t (a int);\nINSERT INTO t VALUES (NUMBER);\nSELECT a + 1 FROM t\n");
        // NUMBER=42 replaces the token NUMBER in the script text, so the insert stores 42. With
        // /scalar the tool returns the final SELECT's value: 42 + 1 = 43.
        Assert.Equal(43, Run("ExecuteScript", server, "", "", "TfsIntegration", script, "/scalar", "NUMBER=42"));

        // The second statement fails: the first is rolled back with it.
        Assert.Equal(-5, Run("ExecuteScript", server, "sa", "secret", "TfsIntegration", "/script:INSERT INTO t VALUES (1);SELECT nosuch FROM t"));
        // A count of 1 shows that only the row from the first run survived the rolled-back script.
        Assert.Equal(1, Run("ExecuteScript", server, "sa", "secret", "TfsIntegration", "/script:SELECT count(*) FROM t", "/scalar"));

        // A script ending with ';' runs and commits, its empty last statement skipped.
        Assert.Equal(1, Run("ExecuteScript", server, "sa", "secret", "TfsIntegration", "/script:INSERT INTO t VALUES (2);"));
        // A count of 2 means the row holding 42 plus the newly committed row.
        Assert.Equal(2, Run("ExecuteScript", server, "sa", "secret", "TfsIntegration", "/script:SELECT count(*) FROM t;", "/scalar"));
    }

    [Fact]
    public void ExecuteScriptErrorPaths()
    {
        string server = NewFolder();
        // The codes seen are -1 for a missing script file, -2 for a server folder that does not
        // exist, -4 for this failing single statement, and 0 when no script is given. The failing
        // two-statement run above gave -5.
        Assert.Equal(-1, Run("ExecuteScript", server, "", "", "TfsIntegration", Path.Combine(server, "missing.sql")));
        Assert.Equal(-2, Run("ExecuteScript", Path.Combine(server, "nosuchserver"), "", "", "TfsIntegration", "/script:SELECT 1"));
        Assert.Equal(-4, Run("ExecuteScript", server, "", "", "TfsIntegration", "/script:SELECT nosuch"));
        Assert.Equal(0, Run("ExecuteScript", server, "", "", "TfsIntegration"));
    }

    internal static string NewSite(string webConfig)
    {
        string site = NewFolder();
        // A null webConfig copies the repository's web/web.config, found five levels above Bin.
        File.WriteAllText(Path.Combine(site, "web.config"), webConfig ?? File.ReadAllText(Path.Combine(Bin, "../../../../../web/web.config")));
        return site;
    }

    private static int SetWebConfig(string site, params string[] args)
    {
        // Builds IisHost's argument list: the site folder, then the tool path, then the tool's own
        // arguments in order.
        string[] all = new string[args.Length + 2];
        all[0] = site;
        all[1] = Path.Combine(Bin, "SetWebConfig.exe");
        args.CopyTo(all, 2);
        return Run("IisHost", all);
    }

    [Fact]
    public void SetWebConfigWritesConnectionAndMailSettings()
    {
        string site = NewSite(null);
        Assert.Equal(1, SetWebConfig(site, "/TeamAlerts", "/srv/sql", "alerts@example.org", "127.0.0.1", "smtpuser", "smtppass"));
        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(site, "web.config"));
        // The second tool argument becomes the Data Source. The catalog and integrated security
        // are written the same way whatever is passed.
        Assert.Equal("Data Source=/srv/sql;Initial Catalog=TfsIntegration;Integrated Security=True",
            doc.SelectSingleNode("//connectionStrings/add[@name='TfsIntegrationConnectionString']/@connectionString").Value);
        Assert.Equal("alerts@example.org", doc.SelectSingleNode("//appSettings/add[@key='MailAddressFrom']/@value").Value);
        Assert.Equal("127.0.0.1", doc.SelectSingleNode("//appSettings/add[@key='SMTPServer']/@value").Value);
        Assert.Equal("smtppass", doc.SelectSingleNode("//appSettings/add[@key='SMTPPassword']/@value").Value);
    }

    [Fact]
    public void SetWebConfigSavesNothingOnError()
    {
        string site = NewSite(null);
        string before = File.ReadAllText(Path.Combine(site, "web.config"));
        // Calls with three arguments and with one argument both give -1 and leave the file
        // unchanged byte for byte.
        Assert.Equal(-1, SetWebConfig(site, "/TeamAlerts", "/srv/sql", "alerts@example.org"));
        Assert.Equal(-1, SetWebConfig(site, "/TeamAlerts"));
        Assert.Equal(before, File.ReadAllText(Path.Combine(site, "web.config")));

        // With the empty SMTPUser entry removed, an otherwise complete call fails with -1 and
        // saves nothing, rather than adding the missing key.
        site = NewSite(before.Replace("<add key=\"SMTPUser\" value=\"\" />", ""));
        before = File.ReadAllText(Path.Combine(site, "web.config"));
        Assert.Equal(-1, SetWebConfig(site, "/TeamAlerts", "/srv/sql", "alerts@example.org", "127.0.0.1", "smtpuser", "smtppass"));
        Assert.Equal(before, File.ReadAllText(Path.Combine(site, "web.config")));
    }
}

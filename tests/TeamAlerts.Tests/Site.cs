/*
 * Builds one running copy of the web site, shared by the whole Site test collection. It copies the
 * web folder, creates the database with ExecuteScript, writes web.config through IisHost and
 * SetWebConfig, then starts start.sh on a loopback port and polls until a page answers. Tests
 * reach the site's TFS data through Tfs and EventService, run SQL through Sql, and browse through
 * Client. Each Client keeps its own cookies and replays a page's hidden fields when it posts.
 * Dispose ends the started process group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Xunit;

// The site, installed into a folder of its own as the README installs it (schema by ExecuteScript, settings by
// SetWebConfig) and started by its start script on a free loopback port.
public class Site : IDisposable
{
    public readonly string Root = InstallerToolTests.NewFolder();
    public readonly string Url;
    private Process process;

    public Site()
    {
        foreach (string file in Directory.GetFiles(ServerSideTests.Web, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(Root, file.Substring(ServerSideTests.Web.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // .db files are skipped so the schema script below builds the database fresh.
            if (!target.EndsWith(".db")) File.Copy(file, target);
        }
        string data = Path.Combine(Root, "App_Data");
        Assert.Equal(1, InstallerToolTests.Run("ExecuteScript", data, "", "", "TfsIntegration", Path.Combine(data, "TeamAlerts.sql")));
        // Settings passed: application path /, the App_Data folder as the data source, and an
        // empty SMTP user and password.
        Assert.Equal(1, InstallerToolTests.Run("IisHost", Root, Path.Combine(InstallerToolTests.Bin, "SetWebConfig.exe"), "/", data, "alerts@example.org", "127.0.0.1", "", ""));
        // Binding to port 0 lets the OS pick a free port, which is read and then released for the
        // site. The port after it is given to FCGI_PORT.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        // setsid starts the script in a new process group, so Dispose can end it and all its
        // children with a single pkill -g.
        ProcessStartInfo start = new ProcessStartInfo("setsid", "bash start.sh") { WorkingDirectory = Root, UseShellExecute = false };
        start.EnvironmentVariables["PORT"] = port.ToString();
        start.EnvironmentVariables["FCGI_PORT"] = (port + 1).ToString();
        process = Process.Start(start);
        // Polls up to 120 times, 500 ms apart, so about a minute. The constructor returns without
        // an error even if the page never answered.
        for (int i = 0; i < 120; i++)
        {
            try { new Client(this).Get("Subscriptions.aspx"); return; }
            catch (Exception) { Thread.Sleep(500); }
        }
    }

    /// <summary>
    /// Each access builds a new server object over the site's tfs.xml, so edits to that file apply
    /// to the next call.
    /// </summary>
    public TeamFoundationServer Tfs { get { return new TeamFoundationServer(Path.Combine(Root, "App_Data/tfs.xml")); } }

    public IEventService EventService { get { return (IEventService)Tfs.GetService(typeof(IEventService)); } }

    public int Subscribe(string user, string condition)
    {
        DeliveryPreference preference = new DeliveryPreference();
        preference.Address = "alice@example.org";
        return EventService.SubscribeEvent(user, "WorkItemChangedEvent", condition, preference, "<subscription />");
    }

    // Runs SQL on the site's database through ExecuteScript.
    public int Sql(string script, bool scalar = false)
    {
        // Without scalar, the result is the tool's status code, 1 on success. With scalar, it is
        // the query's value.
        return InstallerToolTests.Run("ExecuteScript", Path.Combine(Root, "App_Data"), "", "", "TfsIntegration", "/script:" + script, scalar ? "/scalar" : "");
    }

    public void Dispose()
    {
        Process.Start("pkill", "-g " + process.Id).WaitForExit();
    }
}

// One browser session: its cookies, and a form's hidden fields posted back with the fields a user sets.
public class Client
{
    private readonly HttpClient http;
    private readonly Site site;

    public Client(Site site)
    {
        this.site = site;
        // Redirects are not followed, so tests can read the Location header. The cookie container
        // keeps the session across this client's requests.
        http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
    }

    public string Get(string path)
    {
        HttpResponseMessage response = http.GetAsync(site.Url + path).Result;
        // Throws on a non-success status, which the Site constructor's polling loop catches and
        // treats as not yet up.
        response.EnsureSuccessStatusCode();
        return response.Content.ReadAsStringAsync().Result;
    }

    public HttpResponseMessage Post(string path, string form, params string[] fields)
    {
        Dictionary<string, string> values = new Dictionary<string, string>();
        // Every hidden input is copied with its HTML-decoded value, so the post carries the page's
        // view state and event fields.
        foreach (Match input in Regex.Matches(form, "<input[^>]*type=\"hidden\"[^>]*>"))
            values[Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value] = WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
        foreach (string field in fields)
            values[field.Substring(0, field.IndexOf('='))] = field.Substring(field.IndexOf('=') + 1);
        return http.PostAsync(site.Url + path, new FormUrlEncodedContent(values)).Result;
    }

    public static string Text(HttpResponseMessage response)
    {
        return response.Content.ReadAsStringAsync().Result;
    }
}

/// <summary>
/// Ties the collection name used by [Collection("Site")] to a single Site instance shared by those
/// test classes.
/// </summary>
[CollectionDefinition("Site")]
public class SiteCollection : ICollectionFixture<Site> { }

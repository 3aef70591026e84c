/*
 * Tests the create-subscription page in two ways. The first sends HTTP requests to the running
 * Site fixture: the ajax methods read back a SubscriptionEmailGroup row stored beforehand, and the
 * three Create pages must answer with an error. The second drives the compiled CreateSubscription
 * class directly, inside an AppDomain set up as a hosted site whose web.config points at the test
 * SQL server folder. There a hand-built HttpContext with an in-process session stands in for a
 * request; the page's own Build methods create its controls, a project is chosen, a group is
 * ticked and the subscribe handler runs. The stored subscription is then read back through the
 * event service, and its group row through DBAdapter.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using DBAdapter;
using Microsoft.TeamFoundation.Server;
using TeamAlertsSecurityProvider;
using WorkitemEventSubscriptionTool;
using Xunit;

// The create-subscription page: through the running site where it opens, else through its own compiled class.
[Collection("Site")]
public class CreateSubscriptionTests
{
    private readonly Site site;

    public CreateSubscriptionTests(Site site)
    {
        this.site = site;
    }

    [Fact]
    public void AjaxMethodsAnswerForStoredAndUnknownSubscriptions()
    {
        // Deleting first keeps the test repeatable against the shared database; without it, a
        // second run would add another row for subscription 201.
        site.Sql("DELETE FROM SubscriptionEmailGroup WHERE SubscriptionId = 201");
        site.Sql("INSERT INTO SubscriptionEmailGroup VALUES (0, 201, '2026-01-01', '[Apollo]\\Readers', 'Assigned To', '', '')");
        HttpClient http = new HttpClient();
        // Posts subscriptionId as a form field, while the _method query value picks the ajax
        // method; the answer is the raw response body.
        Func<string, int, string> call = (method, id) => Client.Text(http.PostAsync(site.Url + "ajax/CreateSubscription,TeamAlerts.ashx?_method=" + method,
            new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("subscriptionId", id.ToString()) })).Result);
        // The body is a JSON array holding one group name, with its backslash escaped by JSON; the
        // C# literal doubles each backslash again.
        Assert.Equal("[\"[Apollo]\\\\Readers\"]", call("GetEmailGroups", 201));
        Assert.Equal("\"Assigned To\"", call("GetWorkitemField", 201));
        // Subscription 202 has no row, so both methods answer with the JSON literal null.
        Assert.Equal("null", call("GetEmailGroups", 202));
        Assert.Equal("null", call("GetWorkitemField", 202));
    }

    [Fact]
    public void CreatePagesStopAtTheHiddenMasterPagePath()
    {
        foreach (string page in new[] { "CreateCustomSubscription.aspx", "CreateProjectSubscription.aspx", "CreateEmailAlert.aspx" })
        {
            HttpResponseMessage response = new HttpClient().GetAsync(site.Url + page).Result;
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("MasterPage.CreateMasterPage", Client.Text(response));
        }
    }
}

// The compiled page's subscribe logic, its controls built by the page's own builders, in a request of its own.
public partial class ServerSideTests
{
    private static object Call(object page, string method, params object[] args)
    {
        // Public and non-public instance methods are both searched, because the builders and
        // handlers are not public. Invoke wraps anything they throw in a
        // TargetInvocationException, which is why the subscribe step later reads InnerException.
        return page.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(page, args);
    }

    private static T Field<T>(object page, string name)
    {
        // The field is looked up on CreateSubscription rather than on page.GetType(), because
        // reflection on the derived ASP page type does not return the private fields of its base
        // class.
        return (T)typeof(CreateSubscription).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
    }

    // In an application domain of its own, set up as a hosted site whose web.config names the test database:
    // a request's context turns the configuration to the site's.
    [Fact]
    public void ChoosingAProjectAndSubscribingStoresASignedGroup()
    {
        // The site's web.config names the test SQL server folder and its TfsIntegration database,
        // the same pair that the event service opens.
        string site = InstallerToolTests.NewSite("<configuration><connectionStrings><add name=\"TfsIntegrationConnectionString\" connectionString=\"Data Source="
            + Server + ";Initial Catalog=TfsIntegration\" /></connectionStrings></configuration>");
        // Copying the current setup lets the new domain load the test assemblies from the same
        // base folder.
        AppDomain domain = AppDomain.CreateDomain("page", null, AppDomain.CurrentDomain.SetupInformation);
        // These three values make Mono treat the domain as a hosted application rooted at the site
        // folder with virtual path /, so configuration is read from that site's web.config.
        domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        domain.SetData(".appPath", site);
        domain.SetData(".appVPath", "/");
        // Unloading in finally drops the domain even when the callback throws.
        try { domain.DoCallBack(SubscribeThroughThePage); }
        finally { AppDomain.Unload(domain); }
    }

    // Assertions' exceptions do not cross application domains: their text does.
    private static void SubscribeThroughThePage()
    {
        try { SubscribeThroughThePageSteps(); }
        catch (Exception e) { throw new InvalidOperationException(e.ToString()); }
    }

    private static void SubscribeThroughThePageSteps()
    {
        HttpContext context = new HttpContext(new HttpRequest("", "http://127.0.0.1/CreateCustomSubscription.aspx", ""), new HttpResponse(TextWriter.Null));
        SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        // This must be set before the licence check and the page code run, since they read the
        // current context.
        HttpContext.Current = context;
        new SecurityProvider().CheckOnRequestLicenseIsValid();

        Page page = new ASP.createsubscription_aspx();
        typeof(CreateSubscription).GetProperty("TFSManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, Manager());
        // Each builder creates its control and assigns the page field that later steps read
        // through Field, such as grdGroups and txtEmail.
        foreach (string builder in new[] { "BuildXPathBuilderControl1", "BuildDdlFormat", "BuildTxtServiceUrl", "BuildGrdGroups", "BuildGrdFields", "BuildRdlRecipients", "BuildTxtEmail", "BuildLblError", "BuildBtnSubscribe" })
            page.Controls.Add((Control)Call(page, builder));
        DropDownList projects = new DropDownList();
        projects.Items.Add(new ListItem("Apollo", "1") { Selected = true });
        // A new list with Apollo (value 1) selected acts as the sender, so the handler loads that
        // project's groups and fields into the grids.
        Call(page, "SetCurrentProject", projects, EventArgs.Empty);

        GridView groups = Field<GridView>(page, "grdGroups"), fields = Field<GridView>(page, "grdFields");
        Assert.Equal(2, groups.Rows.Count);
        Assert.Equal(2, fields.Rows.Count);
        // Ticking the first group row is what makes the stored group read [Apollo]\Contributors
        // further down.
        groups.Rows[0].Cells[0].Controls.OfType<CheckBox>().First().Checked = true;
        Field<TextBox>(page, "txtEmail").Text = "ops@example.org";
        page.GetType().GetProperty("GeneratedXPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, "\"PortfolioProject\" = 'Apollo'");
        // Last it redirects, and outside a request the page has no response to redirect.
        Exception redirect = Assert.Throws<TargetInvocationException>(() => Call(page, "btnSubscribe_Click", page, new ImageClickEventArgs(1, 1)));
        Assert.Contains("Response", redirect.InnerException.Message);

        // Single fails unless exactly one subscription is stored for this account, so a duplicate
        // left over from an earlier run would fail the test.
        Subscription subscription = Manager().EventService.EventSubscriptions("CONTOSO\\alice").Single();
        Assert.Equal("\"PortfolioProject\" = 'Apollo'", subscription.ConditionString);
        Assert.Equal(DeliveryType.EmailHtml, subscription.DeliveryPreference.Type);
        SubscriptionEmailGroup group = DBAdapter.DBAdapter.Instance.GetSubscriptionEmailGroup(subscription.ID);
        Assert.Equal("[Apollo]\\Contributors", group.ProjectUserGroups);
        Assert.Equal("ops@example.org", group.Emails);
        Assert.True(new SecurityProvider().SubsNIsValid(DBAdapter.DBAdapter.Instance.GetSubs0().DateCreated, group));
    }
}

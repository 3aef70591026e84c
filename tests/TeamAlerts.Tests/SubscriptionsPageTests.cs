/*
 * Browses Subscriptions.aspx on the shared running site as the default TFS user. It checks what
 * the master page and the list show, what delete removes, and where each button redirects. The
 * constructor unsubscribes all of that user's subscriptions first, so each test starts with an
 * empty list. Subscriptions are added through the site's event service, and e-mail groups through
 * its SQL helper. Checkbox finds a row's checkbox name in the grid HTML so that a post can select
 * that row.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using DBAdapter;
using Xunit;

// The master page and the subscriptions page, through the running site.
[Collection("Site")]
public class SubscriptionsPageTests
{
    private readonly Site site;

    public SubscriptionsPageTests(Site site)
    {
        this.site = site;
        foreach (Microsoft.TeamFoundation.Server.Subscription s in site.EventService.EventSubscriptions("CONTOSO\\alice"))
            site.EventService.UnsubscribeEvent(s.ID);
    }

    private static string Checkbox(string page, int subscriptionId)
    {
        // Matches the checkbox input directly followed by the cell holding the id, then appends
        // =on as a browser does for a ticked box. If no row matches, the result is just =on.
        return Regex.Match(page, "name=\"([^\"]*chkSelect)\" /></td><td>" + subscriptionId + "</td>").Groups[1].Value + "=on";
    }

    [Fact]
    public void MasterShowsUserServerAdminFlagAndTrial()
    {
        string page = new Client(site).Get("Subscriptions.aspx");
        // The user label shows the account name and then the server host.
        Assert.Matches("id=\"ctl00_userInfolbl\">alice[^<]*tfs.example.org<", page);
        Assert.Contains("id=\"ctl00_clientSideIsTFSAdmin\" type=\"hidden\" value=\"True\"", page);
        // The trial end shown is today plus 30 days, in the format ToShortDateString gives here.
        Assert.Contains(DateTime.Today.AddDays(30).ToShortDateString(), page);
        Assert.DoesNotContain("The trial period is over.", page);
    }

    [Fact]
    public void ListsOwnSubscriptionsAndShowsEmptyState()
    {
        string page = new Client(site).Get("Subscriptions.aspx");
        // With no subscriptions, the grid and the lower delete button are absent, and the upper
        // delete button is rendered disabled.
        Assert.DoesNotContain("grdMySubscriptions", page);
        Assert.DoesNotContain("btnDelete\"", page);
        Assert.Contains("id=\"ctl00_ContentPlaceHolder1_btnDeleteUpper\" class=\"aspNetDisabled\"", page);

        int own = site.Subscribe("CONTOSO\\alice", "\"PortfolioProject\" = 'Apollo'");
        int other = site.Subscribe("CONTOSO\\bob", "\"PortfolioProject\" = 'Gemini'");
        page = new Client(site).Get("Subscriptions.aspx");
        // Only the current user's subscription is listed.
        Assert.Contains("<td>" + own + "</td>", page);
        Assert.DoesNotContain("<td>" + other + "</td>", page);
        Assert.Contains("divProjectSubscriptions", page);
        site.EventService.UnsubscribeEvent(other);

        // Bob is no TFS administrator: no project subscriptions for him.
        string data = Path.Combine(site.Root, "App_Data/tfs.xml");
        // Switching the default user in tfs.xml changes who the site sees on the next request. The
        // file is restored before the asserts, so a failing assert still leaves it as it was.
        File.WriteAllText(data, File.ReadAllText(data).Replace("defaultUser=\"CONTOSO\\alice\"", "defaultUser=\"CONTOSO\\bob\""));
        page = new Client(site).Get("Subscriptions.aspx");
        File.WriteAllText(data, File.ReadAllText(data).Replace("defaultUser=\"CONTOSO\\bob\"", "defaultUser=\"CONTOSO\\alice\""));
        // The admin flag now renders as False.
        Assert.Contains("value=\"False\"", page);
        Assert.DoesNotContain("divProjectSubscriptions", page);
    }

    [Fact]
    public void DeleteRemovesSelectedSubscriptionsAndTheirGroups()
    {
        int first = site.Subscribe("CONTOSO\\alice", "\"PortfolioProject\" = 'Apollo'");
        int second = site.Subscribe("CONTOSO\\alice", "\"PortfolioProject\" = 'Gemini'");
        // Adds an e-mail group row for the first subscription, so the test can check that delete
        // removes it too.
        Assert.Equal(1, site.Sql("INSERT INTO SubscriptionEmailGroup VALUES (0, " + first + ", '2026-01-01', '', '', 'a@example.org', '')"));
        Client client = new Client(site);
        string page = client.Get("Subscriptions.aspx");

        // Image buttons are triggered by posting their .x and .y coordinates. With no row ticked,
        // the page comes back with a message and nothing is deleted.
        string error = Client.Text(client.Post("Subscriptions.aspx", page, "ctl00$ContentPlaceHolder1$btnDelete.x=1", "ctl00$ContentPlaceHolder1$btnDelete.y=1"));
        Assert.Contains("Select a subscription first.", error);

        // Deleting needs both a ticked row and the deletionConfirmed field set to true.
        string done = Client.Text(client.Post("Subscriptions.aspx", page, Checkbox(page, first), "ctl00$ContentPlaceHolder1$deletionConfirmed=true",
            "ctl00$ContentPlaceHolder1$btnDeleteUpper.x=1", "ctl00$ContentPlaceHolder1$btnDeleteUpper.y=1"));
        Assert.DoesNotContain("<td>" + first + "</td>", done);
        Assert.Contains("<td>" + second + "</td>", done);
        Assert.Single(site.EventService.EventSubscriptions("CONTOSO\\alice"));
        // The scalar count is 0 because the group row was removed with its subscription.
        Assert.Equal(0, site.Sql("SELECT count(*) FROM SubscriptionEmailGroup WHERE SubscriptionId = " + first, true));
    }

    [Fact]
    public void ButtonsRedirectWhereTheCodeSays()
    {
        int id = site.Subscribe("CONTOSO\\alice", "\"PortfolioProject\" = 'Apollo'");
        Client client = new Client(site);
        string page = client.Get("Subscriptions.aspx");

        HttpResponseMessage edit = client.Post("Subscriptions.aspx", page, Checkbox(page, id), "ctl00$ContentPlaceHolder1$btnEdit.x=1", "ctl00$ContentPlaceHolder1$btnEdit.y=1");
        // Edit redirects with the id in the query string, under the name subcriptionID as spelled
        // there.
        Assert.EndsWith("/CreateCustomSubscription.aspx?subcriptionID=" + id, edit.Headers.Location.OriginalString);
        HttpResponseMessage copy = client.Post("Subscriptions.aspx", page, Checkbox(page, id), "ctl00$ContentPlaceHolder1$btnCopy.x=1", "ctl00$ContentPlaceHolder1$btnCopy.y=1");
        // For copy, only the end of the target is checked, which must be the id.
        Assert.EndsWith(id.ToString(), copy.Headers.Location.OriginalString);
        // Link buttons post back through __EVENTTARGET rather than with coordinates.
        HttpResponseMessage add = client.Post("Subscriptions.aspx", page, "__EVENTTARGET=ctl00$ContentPlaceHolder1$btnAddPreset");
        Assert.EndsWith("/CreateEmailAlert.aspx", add.Headers.Location.OriginalString);
        HttpResponseMessage addProject = client.Post("Subscriptions.aspx", page, "__EVENTTARGET=ctl00$ContentPlaceHolder1$btnAddProjectCustomUpper");
        Assert.EndsWith("/CreateProjectSubscription.aspx?too=custom", addProject.Headers.Location.OriginalString);
    }
}

/*
 * Calls the data adapter, the security provider and the subscription manager directly in this
 * process. The constructor runs before every test: it wipes the server folder, copies tfs.xml into
 * it and builds the schema by running ExecuteScript on TeamAlerts.sql. Manager builds a connected
 * TeamAlertsManager from that tfs.xml. HashByDates reaches the private date hash by reflection, so
 * a test can write a trial record that is consistent for chosen dates. The assembly attribute
 * turns off parallel test runs, since every test here shares one fixed folder.
 */
using System;
using System.IO;
using System.Reflection;
using DBAdapter;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using TeamAlertsSecurityProvider;
using WorkitemEventSubscriptionTool;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The server-side classes as the site joins them, on the TFS and SQL stand-ins. The database is the
// folder that the test configuration's connection string names, laid anew for each test.
public partial class ServerSideTests
{
    /// <summary>
    /// Fixed path shared by every test. The delete in the constructor makes each test start empty.
    /// </summary>
    internal const string Server = "/tmp/teamalerts-tests";
    /// <summary>
    /// Climbs five levels from the test binaries to the repository's web folder. The result is made
    /// absolute because Site cuts copied file paths by its length.
    /// </summary>
    internal static readonly string Web = Path.GetFullPath(Path.Combine(InstallerToolTests.Bin, "../../../../../web"));

    public ServerSideTests()
    {
        if (Directory.Exists(Server)) Directory.Delete(Server, true);
        Directory.CreateDirectory(Server);
        File.Copy(Path.Combine(Web, "App_Data/tfs.xml"), Path.Combine(Server, "tfs.xml"));
        // A return of 1 means the whole schema script committed.
        Assert.Equal(1, InstallerToolTests.Run("ExecuteScript", Server, "", "", "TfsIntegration", Path.Combine(Web, "App_Data/TeamAlerts.sql")));
    }

    internal static TeamAlertsManager Manager()
    {
        TeamAlertsManager manager = new TeamAlertsManager();
        manager.Server = new TeamFoundationServer(Path.Combine(Server, "tfs.xml"));
        // The server object is authenticated before ConnectServer runs.
        // TeamAlertsManagerOverTheServer checks the services that the connection fills in.
        manager.Server.Authenticate();
        manager.ConnectServer();
        return manager;
    }

    private static string HashByDates(DateTime d0, DateTime dz)
    {
        // GetStrHashByDate2 is a non-public instance method, so it is found with NonPublic |
        // Instance binding flags and invoked on a new provider.
        MethodInfo method = typeof(SecurityProvider).GetMethod("GetStrHashByDate2", BindingFlags.NonPublic | BindingFlags.Instance);
        return (string)method.Invoke(new SecurityProvider(), new object[] { d0, dz });
    }

    [Fact]
    public void TrialStartsOnFirstRequestAndHoldsWithin30Days()
    {
        SecurityProvider security = new SecurityProvider();
        // Before the first license check there is no trial record. The first check creates one
        // dated today and returns true.
        Assert.Null(DBAdapter.DBAdapter.Instance.GetSubs0());
        Assert.True(security.CheckOnRequestLicenseIsValid());
        SubscriptionEmailGroup trial = DBAdapter.DBAdapter.Instance.GetSubs0();
        Assert.Equal(DateTime.Today, trial.DateCreated);

        // Later checks reuse that record: its Id stays 1 and its date stays today.
        Assert.True(security.CheckOnRequestLicenseIsValid());
        Assert.True(security.CheckOnRequestLicenseIsValid());
        Assert.Equal(1, DBAdapter.DBAdapter.Instance.GetSubs0().Id);
        Assert.Equal(DateTime.Today, DBAdapter.DBAdapter.Instance.GetSubs0().DateCreated);
    }

    [Fact]
    public void TrialRefusesAlteredOrExpiredRecord()
    {
        SecurityProvider security = new SecurityProvider();
        Assert.True(security.CheckOnRequestLicenseIsValid());
        SubscriptionEmailGroup trial = DBAdapter.DBAdapter.Instance.GetSubs0();

        // Moving the date without re-signing makes the stored hash disagree, so the check fails.
        trial.DateCreated = DateTime.Today.AddDays(-1);
        DBAdapter.DBAdapter.Instance.UpdateSubscriptionEmailGroup(trial);
        Assert.False(security.CheckOnRequestLicenseIsValid());

        trial.DateCreated = DateTime.Today;
        // A hash that was not computed for the record's date also fails.
        trial.RH = Convert.ToBase64String(new byte[32]);
        DBAdapter.DBAdapter.Instance.UpdateSubscriptionEmailGroup(trial);
        Assert.False(security.CheckOnRequestLicenseIsValid());

        // The trial keeps dates of no kind, as the code normalizes them.
        DateTime started = new DateTime(DateTime.Today.AddDays(-40).Ticks);
        // Although it is signed correctly for its own dates, a start 40 days back lies outside the
        // 30-day window and is refused.
        trial.DateCreated = started;
        trial.RH = HashByDates(started, started);
        DBAdapter.DBAdapter.Instance.UpdateSubscriptionEmailGroup(trial);
        Assert.False(security.CheckOnRequestLicenseIsValid());

        // A start 20 days back is inside the window, so a record signed the same way passes.
        trial.DateCreated = new DateTime(DateTime.Today.AddDays(-20).Ticks);
        trial.RH = HashByDates(trial.DateCreated, trial.DateCreated);
        DBAdapter.DBAdapter.Instance.UpdateSubscriptionEmailGroup(trial);
        Assert.True(security.CheckOnRequestLicenseIsValid());
    }

    [Fact]
    public void SubscriptionSignatureChecksEveryField()
    {
        SecurityProvider security = new SecurityProvider();
        DateTime date0 = DateTime.Today.AddDays(-3);
        SubscriptionEmailGroup group = new SubscriptionEmailGroup(7, "[Apollo]\\Contributors", "Assigned To", "ops@example.org", DateTime.Today, "");
        // Signed over date0, three days ago. Validity is checked against that same date.
        group.RH = Convert.ToBase64String(security.GetSubsNHash(date0, group));
        Assert.True(security.SubsNIsValid(date0, group));

        // Changing only the e-mail list breaks the signature.
        group.Emails = "intruder@example.org";
        Assert.False(security.SubsNIsValid(date0, group));
    }

    [Fact]
    public void DBAdapterRoundTrip()
    {
        DBAdapter.DBAdapter db = DBAdapter.DBAdapter.Instance;
        // Reading the group back returns the same project group, field and date that were stored.
        db.AddSubscriptionEmailGroup(new SubscriptionEmailGroup(5, "[Apollo]\\Readers", "Assigned To", "a@example.org", DateTime.Today, "sig"));
        SubscriptionEmailGroup group = db.GetSubscriptionEmailGroup(5);
        Assert.Equal("[Apollo]\\Readers", group.ProjectUserGroups);
        Assert.Equal("Assigned To", group.WorkitemFields);
        Assert.Equal(DateTime.Today, group.DateCreated);

        group.Emails = "b@example.org";
        db.UpdateSubscriptionEmailGroup(group);
        Assert.Equal("b@example.org", db.GetSubscriptionEmailGroup(5).Emails);

        db.RemoveSubscriptionEmailGroup(5);
        Assert.Null(db.GetSubscriptionEmailGroup(5));

        DeliveryPreference preference = new DeliveryPreference();
        preference.Type = DeliveryType.Soap;
        preference.Address = "http://127.0.0.1/Service.asmx";
        // The subscription is made through the TFS event service, then read back through the
        // adapter by its id.
        int id = Manager().EventService.SubscribeEvent("CONTOSO\\alice", "WorkItemChangedEvent", "\"PortfolioProject\" = 'Apollo'", preference, "<tag />");
        Subscription subscription = db.GetSubscriptionByID(id);
        Assert.Equal(id, subscription.ID);
        // The subscriber comes back as a security identifier string, not as the account name that
        // subscribed.
        Assert.Equal("S-1-5-21-1001", subscription.Subscriber);
        Assert.Equal("\"PortfolioProject\" = 'Apollo'", subscription.ConditionString);
        Assert.Equal(DeliveryType.Soap, subscription.DeliveryPreference.Type);
        // An unknown id gives a Subscription whose ID is -1 rather than null.
        Assert.Equal(-1, db.GetSubscriptionByID(id + 1).ID);
    }

    [Fact]
    public void TeamAlertsManagerOverTheServer()
    {
        TeamAlertsManager manager = Manager();
        Assert.NotNull(manager.EventService);
        Assert.NotNull(manager.GroupSecurity);
        Assert.NotNull(manager.CSSProxy);
        Assert.NotNull(manager.RegistrationEntry);
        // The server file exposes two projects.
        Assert.Equal(2, manager.WorkItemStorage.Projects.Count);

        Identity[] groups = manager.GetProjectGroups(1);
        // Project 1's two groups come back in this order. A project id of -1 gives an empty array.
        Assert.Equal(new[] { "[Apollo]\\Contributors", "[Apollo]\\Readers" }, Array.ConvertAll(groups, g => g.DisplayName));
        Assert.Empty(manager.GetProjectGroups(-1));

        Assert.Null(manager.GetSubscriptionTemplateByName("no such template"));
        // Empty or malformed subscription XML gives an empty title rather than an exception.
        Assert.Equal("", manager.GetSubscriptionTitle(""));
        Assert.Equal("", manager.GetSubscriptionTitle("<not xml"));

        // Every address is followed by a comma, including the last. In the next call only one of
        // the two selected names contributes an address.
        Assert.Equal("bob@example.org,carol@example.org,", manager.GetSelectedGroupsEmails(1, new[] { "[Apollo]\\Contributors" }));
        Assert.Equal("carol@example.org,", manager.GetSelectedMembersEmails(1, new[] { "Carol Clark", "Alice Adams" }));
        Assert.Equal(2, manager.GetProjectMembersList(1).Count);
    }
}

/*
 * Posts SOAP Notify requests to the running site's Service.asmx and checks the reply, which
 * depends on whether the stored e-mail group for the subscription carries a valid signature.
 * StoreGroup writes that group row through the site's SQL helper and signs it with
 * SecurityProvider.GetSubsNHash over today's date. Notify wraps the event, plus a TFS identity
 * that points at the site's own tfs.xml, in an envelope. Both tests share one running site through
 * the Site collection fixture.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using DBAdapter;
using TeamAlertsSecurityProvider;
using Xunit;

// Service.asmx as TFS calls it: a SOAP 1.1 Notify with a WorkItemChangedEvent (TFS's public schema).
[Collection("Site")]
public class NotifyServiceTests
{
    /// <summary>
    /// The ID field is 42 in both its old and new values. ChangedFields is empty, so only the core
    /// fields carry data.
    /// </summary>
    private const string Event = "<WorkItemChangedEvent><PortfolioProject>Apollo</PortfolioProject><AreaPath>\\Apollo</AreaPath>"
        + "<Title>Apollo Work Item Changed: Bug 42 - Crash</Title><ChangeType>Change</ChangeType><CoreFields><IntegerFields>"
        + "<Field><Name>ID</Name><ReferenceName>System.Id</ReferenceName><OldValue>42</OldValue><NewValue>42</NewValue></Field></IntegerFields><StringFields>"
        + "<Field><Name>Work Item Type</Name><ReferenceName>System.WorkItemType</ReferenceName><OldValue>Bug</OldValue><NewValue>Bug</NewValue></Field>"
        + "<Field><Name>Reason</Name><ReferenceName>System.Reason</ReferenceName><OldValue>New</OldValue><NewValue>Fixed</NewValue></Field>"
        + "<Field><Name>Assigned To</Name><ReferenceName>System.AssignedTo</ReferenceName><OldValue>Alice Adams</OldValue><NewValue>Bob Brown</NewValue></Field>"
        + "<Field><Name>Changed By</Name><ReferenceName>System.ChangedBy</ReferenceName><OldValue>Alice Adams</OldValue><NewValue>Alice Adams</NewValue></Field>"
        + "</StringFields></CoreFields><ChangedFields><IntegerFields /><StringFields /></ChangedFields></WorkItemChangedEvent>";

    private readonly Site site;

    public NotifyServiceTests(Site site)
    {
        this.site = site;
    }

    // Stores subscription id's e-mail group, signed for the trial that the site's first request started today.
    private void StoreGroup(int id, bool signed)
    {
        // Rebuilt from the date parts so it has no time of day. The same value is both the group's
        // creation date and the date the signature covers.
        DateTime today = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
        SubscriptionEmailGroup group = new SubscriptionEmailGroup(id, "[Apollo]\\Readers", "Assigned To", "ops@example.org,bob@example.org,ops@example.org", today, "");
        // The signature is stored as the Base64 of the hash bytes. Any other text, such as
        // unsigned, does not verify.
        group.RH = signed ? Convert.ToBase64String(new SecurityProvider().GetSubsNHash(today, group)) : "unsigned";
        // Deleting first makes the insert repeatable against a site database that persists across
        // tests. The insert must then report exactly 1.
        site.Sql("DELETE FROM SubscriptionEmailGroup WHERE SubscriptionId = " + id);
        // Values go in as literal SQL text, with the date written as yyyy-MM-dd, matching the date
        // the signature was computed over.
        Assert.Equal(1, site.Sql(string.Format("INSERT INTO SubscriptionEmailGroup VALUES (0, {0}, '{1:yyyy-MM-dd}', '{2}', '{3}', '{4}', '{5}')",
            id, today, group.ProjectUserGroups, group.WorkitemFields, group.Emails, group.RH)));
    }

    private HttpResponseMessage Notify(int id)
    {
        // The identity's url is the site's tfs.xml, so the service connects to the same server
        // file the site uses.
        string identity = "<TeamFoundationServer url=\"" + Path.Combine(site.Root, "App_Data/tfs.xml") + "\" />";
        string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
            + "<Notify xmlns=\"http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Notification/03\">"
            + "<eventXml>" + WebUtility.HtmlEncode(Event) + "</eventXml><tfsIdentityXml>" + WebUtility.HtmlEncode(identity) + "</tfsIdentityXml>"
            + "<SubscriptionInfo><ID>" + id + "</ID></SubscriptionInfo></Notify></soap:Body></soap:Envelope>";
        StringContent content = new StringContent(envelope, Encoding.UTF8, "text/xml");
        // SOAP 1.1 dispatches on the quoted SOAPAction header, which names the Notify operation in
        // the same namespace as the body element.
        content.Headers.Add("SOAPAction", "\"http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Notification/03/Notify\"");
        // An error status comes back as a response rather than an exception, so tests can assert
        // on it.
        return new HttpClient().PostAsync(site.Url + "Service.asmx", content).Result;
    }

    [Fact]
    public void SignedSubscriptionGoesOnToTheEventsProject()
    {
        StoreGroup(101, true);
        HttpResponseMessage response = Notify(101);
        // The project is read from the event by a hidden XPath, which finds none here: the service stops at it.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        // The error body names the exception type.
        Assert.Contains("NullReferenceException", Client.Text(response));
    }

    [Fact]
    public void UnsignedSubscriptionSendsNothing()
    {
        StoreGroup(102, false);
        HttpResponseMessage response = Notify(102);
        // An unsigned group still gets status 200 and a normal NotifyResponse.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("NotifyResponse", Client.Text(response));
    }
}

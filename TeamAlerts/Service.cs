/*
 * Receives Team Foundation Server work item event notifications over SOAP and emails them to the
 * recipients configured for the matching subscription. Notify parses the event and loads the
 * subscription's email group from the database, and it goes on only if the security check accepts
 * it. It then connects to TFS and collects addresses from chosen project groups, from people named
 * in configured work item fields and from fixed addresses. SendMail removes duplicates and sends
 * one message per recipient, each built by CreateMessage with an XSLT-rendered HTML body.
 * Configuration keys and XPath strings pass through StringCipher.DecodeUtf8 at run time.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Xml.Xsl;
using Microsoft.TeamFoundation.Server;
using TeamAlertsSecurityProvider;
using WorkitemEventSubscriptionTool;
using Microsoft.TeamFoundation.Client;
using DBAdapter;
using System.Net;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Net.Mail;

[WebService(Namespace = "http://YOUR_NAMESPACE/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class Service : System.Web.Services.WebService
{
    #region Web Service Method
    
    /// <summary>
    /// The attributes fix the request namespace and SOAP action a caller must send for its request
    /// to be routed to this method.
    /// </summary>
    [WebMethod]
    [System.Web.Services.Protocols.SoapDocumentMethod(
        RequestNamespace = "http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Notification/03",
        Action = "http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Notification/03/Notify")]
    public void Notify(string eventXml, string tfsIdentityXml, SubscriptionInfo SubscriptionInfo)
    {

        XmlDocument eventXMLDocument = new XmlDocument();
        // A null resolver keeps LoadXml from fetching external resources that the event text
        // points to.
        eventXMLDocument.XmlResolver = null;
        eventXMLDocument.LoadXml(eventXml);
        XmlElement eventData = eventXMLDocument.DocumentElement;

        int scriptionID = SubscriptionInfo.ID;
        // The subscription ID sent with the call keys the database lookup of the recipients and
        // work item fields configured for this subscription.
        SubscriptionEmailGroup curs = DBAdapter.DBAdapter.Instance.GetSubscriptionEmailGroup(scriptionID);
       
        TeamAlertsSecurityProvider.SecurityProvider security = new TeamAlertsSecurityProvider.SecurityProvider();
        SubscriptionEmailGroup subs = DBAdapter.DBAdapter.Instance.GetSubs0();

        // Everything below runs only when SubsNIsValid accepts the creation date of the GetSubs0
        // record together with this group; otherwise the notification is dropped without any mail.
        if (security.SubsNIsValid(subs.DateCreated, curs))
        {
            // Split with a single char keeps empty entries here, unlike the other splits in this
            // class.
            string[] projectGroups = curs.ProjectUserGroups.Split(',');
            // Takes the third token after splitting on spaces, quotes, angle brackets and equals
            // signs; for <a b="c"/> the tokens are a, b, c and /, giving c. Fewer than three
            // tokens throws IndexOutOfRangeException.
            string userName = tfsIdentityXml.Split(new char[] { ' ', '"', '<', '>', '=' }, StringSplitOptions.RemoveEmptyEntries)[2];
            TeamAlertsManager taManager = ConnectServer(Obfuscation.StringCipher.DecodeUtf8("gO7AY38="), Obfuscation.StringCipher.DecodeUtf8(""), Obfuscation.StringCipher.DecodeUtf8("g+NpYIHR"), userName);
            // A failed connection or authentication makes ConnectServer return null, and the event
            // is dropped without mail.
            if (taManager == null) return;
            string projectName = GetProjectName(eventData);
            // The project name from the event selects the project whose numeric ID scopes both
            // email lookups below.
            int projectID = taManager.WorkItemStorage.Projects[projectName].Id;

            //通知团队中选择的成员组
            string emailAddress = taManager.GetSelectedGroupsEmails(projectID, projectGroups);

            //通知配置中的团队成员
            string emailAddress2 = string.Empty;
            // Yields the values of the configured work item fields present in this event, which
            // are then used as member names.
            string workItemField = GetNotifyWorkItemField(eventData, curs.WorkitemFields);
            if (!string.IsNullOrEmpty(workItemField))
            {
                string[] names = workItemField.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                emailAddress2 = taManager.GetSelectedMembersEmails(projectID, names);
            }
            // The three sources are joined without a separator; SendMail later splits the combined
            // string on spaces and commas.
            emailAddress = emailAddress + emailAddress2 + curs.Emails;
            // If every source is empty, no mail is sent.
            if (string.IsNullOrEmpty(emailAddress)) return;

            SendMail(emailAddress, eventData, eventXml);
        }
    }
    #endregion

    #region Methods defined by TFS Event Subscription template
    /// <summary>
    /// 初始化TeamAlertsManager
    /// </summary>
    /// <param name="domain">域名</param>
    /// <param name="userName">用户名</param>
    /// <param name="password">密码</param>
    /// <param name="serverName">TFS服务器地址</param>
    /// <returns></returns>
    private TeamAlertsManager ConnectServer(string domain, string userName, string password, string serverName)
    {
        TeamFoundationServer serverObject = null;
        try
        {
            var credential = new NetworkCredential(userName, password, domain);
            serverObject = new TeamFoundationServer(serverName, credential);
            // Authenticating here makes bad credentials or an unreachable server throw inside this
            // try, which turns them into a null return.
            serverObject.Authenticate();
        }
        catch (Exception)
        {
            return null;
        }

        TeamAlertsManager taManager = new TeamAlertsManager();
        taManager.Server = serverObject;
        taManager.UserDomain = serverObject.AuthenticatedUserIdentity.Domain;
        taManager.UserDomain = serverObject.AuthenticatedUserIdentity.AccountName;
        taManager.ConnectServer();
        return taManager;
    }

    /// <summary>
    /// 生成邮件内容
    /// </summary>
    /// <param name="eventXml">事件内容</param>
    /// <returns></returns>
    private string GetMessageBody(string eventXml)
    {
        XslCompiledTransform xslt = new XslCompiledTransform();
        // The stylesheet path comes from an application setting and is resolved by Server.MapPath;
        // the stylesheet is loaded again on every call, which means once per recipient.
        xslt.Load(Server.MapPath(ConfigurationManager.AppSettings[Obfuscation.StringCipher.DecodeUtf8("EuoSER0zBSNrdiRrbwYUHDBshQIttc9L")]));
        // DTDs are prohibited and no resolver is set, so parsing the event for the transform
        // cannot pull in external content.
        XPathDocument xmlDoc = new XPathDocument(XmlReader.Create(new StringReader(eventXml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
        MemoryStream outputStream = new MemoryStream();
        xslt.Transform(xmlDoc, new XmlTextWriter(outputStream, Encoding.UTF8));
        // The transformed output is read back from the memory stream as UTF-8 text and becomes the
        // HTML body.
        return Encoding.UTF8.GetString(outputStream.ToArray());
    }

    /// <summary>
    /// 消息邮件格式
    /// </summary>
    /// <param name="to">收件人</param>
    /// <param name="eventData">事件信息</param>
    /// <param name="eventXml">事件Xml</param>
    /// <returns></returns>
    private MailMessage CreateMessage(MailAddress to, XmlElement eventData, string eventXml)
    {
        // The sender address comes from an application setting, and its display name comes from a
        // decoded constant.
        MailMessage message = new MailMessage(new MailAddress(ConfigurationManager.AppSettings[Obfuscation.StringCipher.DecodeUtf8("bF8IhJlbX3wZPqxI")], Obfuscation.StringCipher.DecodeUtf8("xz/k4KskcAIeZk9X")), to);
        message.Body = GetMessageBody(eventXml);
        message.IsBodyHtml = true;
        string[] messageInfo = GetSimpleMessageInfo(eventData);
        // The format receives the five values in the order GetSimpleMessageInfo returns them; the
        // fourth, the reason, is lowercased, and the fifth, the ID, may be empty.
        message.Subject = string.Format(Obfuscation.StringCipher.DecodeUtf8("eKO0UFuQqPlXtxlijdS7JOUkvQU0fUOa"), messageInfo[0], messageInfo[1], messageInfo[2], messageInfo[3].ToLower(), messageInfo[4]);

        return message;
    }

    /// <summary>
    /// 发送邮件
    /// </summary>
    /// <param name="toString">收件人集合</param>
    /// <param name="eventData">事件内容</param>
    /// <param name="eventXml">事件Xml</param>
    private void SendMail(string toString, XmlElement eventData, string eventXml)
    {

        // Addresses may be separated by spaces or commas, and empty pieces from doubled separators
        // are dropped.
        string[] allAddresses = toString.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        // The dictionary only records which addresses were seen, while the list keeps first-seen
        // order; matching is case-sensitive, so a@x and A@x both get mail.
        Dictionary<string, int> knownAddresses = new Dictionary<string, int>();
        List<string> addresses = new List<string>(); 
        for(int index=0;index<allAddresses.Length;index++) {
        if (!knownAddresses.ContainsKey(allAddresses[index]))
        {
            knownAddresses.Add(allAddresses[index], 0);
            addresses.Add(allAddresses[index]);
        }}
        allAddresses = addresses.ToArray();

        using (SmtpClient client = new SmtpClient(ConfigurationManager.AppSettings[Obfuscation.StringCipher.DecodeUtf8("pl4qVREzCwEiZ34I")]))
        {
            // Credentials are attached only when this setting is non-empty, and the same setting
            // is then passed as the password.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings[Obfuscation.StringCipher.DecodeUtf8("oA1ItpwTS5kfgouQ")]))
            {
                client.Credentials = new NetworkCredential(ConfigurationManager.AppSettings[Obfuscation.StringCipher.DecodeUtf8("oA6VywUAHJk=")], ConfigurationManager.AppSettings[Obfuscation.StringCipher.DecodeUtf8("oA1ItpwTS5kfgouQ")]);
            }
            // Each recipient gets a separate message. A malformed address makes the MailAddress
            // constructor throw FormatException, which stops sending to the remaining addresses.
            for (int i = 0; i < allAddresses.Length; i++)
            {
                using (MailMessage message = CreateMessage(new MailAddress(allAddresses[i]), eventData, eventXml))
                    client.Send(message);
            }
        }
    }
    #endregion

    #region Helper Methods defined by Team Alerts
    // Gets Project Name
    private string GetProjectName(XmlElement eventData)
    {
        string projectName = string.Empty;
        try
        {
            // If the node is missing, the resulting NullReferenceException is caught and its
            // message text is returned as the project name, which Notify then uses for the project
            // lookup.
            projectName = eventData.SelectSingleNode(Obfuscation.StringCipher.DecodeUtf8("ef9yAqyH1i1jRa1K")).InnerText;
        }
        catch (System.Exception ex)
        {
            projectName = ex.Message;
        }
        return projectName;
    }

    // Gets other required field values
    private string[] GetSimpleMessageInfo(XmlElement eventData)
    {
        // Slots 0 to 3 hold change type, item type, changed-by and reason; each of those nodes
        // must exist, because InnerText on a missing node throws NullReferenceException.
        string[] messageInfo = new string[5];

        // change type
        messageInfo[0] = eventData.SelectSingleNode(Obfuscation.StringCipher.DecodeUtf8("sMzHFhLdlhWfZ1jARY9HFQYswQ7Vz3foXfintj5ODJ3h4FSv78CBXJXyWJRy1vZuseqrxMskmcIrHD9GJcRcPZJGCveuh5KpWzjt")).InnerText;

        // changed item type
        messageInfo[1] = eventData.SelectSingleNode(Obfuscation.StringCipher.DecodeUtf8("sMzHFhLdlhWfZ1iqL4N/FnZPxQPSvX93SP0Yh9YeLiy9wQA0z8/gYbx1Eji00rbWjpEKi+TpLxqd6Vq5tI8O8FGY")).InnerText;

        // changed by
        messageInfo[2] = eventData.SelectSingleNode(Obfuscation.StringCipher.DecodeUtf8("sMzHFhLdlhWfZ1jARY9HFQYswQ7Vz3foXfintj5ODJ3h4FSv78CBXJXyWJRy1vZuseqrxM4qsKLoiVuVohmEn56gQUg=")).InnerText;

        // reason
        messageInfo[3] = eventData.SelectSingleNode(Obfuscation.StringCipher.DecodeUtf8("sMzHFhLdlhWfZ1jARY9HFQYswQ7Vz3foXfintj5ODJ3h4FSv78CBXJXyWJRy1vZuseqrxM8LMhIrtHj03WS9zGMBGvs=")).InnerText;

        // changed Id
        XmlNode idNode = eventData.SelectSingleNode(Obfuscation.StringCipher.DecodeUtf8("sMzHFhLdlhWfZ1jARY9HFQYswQ7Vz3foXfintj5ODJ3h4FSv78CBXJXyWJRy1vZuseqrxMEIPubKmyq4LvY90Ue4L+pJGC47Zg=="));
        // Only the ID is optional; a missing ID node leaves an empty string, so the subject still
        // gets five values.
        if (idNode != null)
        {
            messageInfo[4] = idNode.InnerText;
        }
        else
        {
            messageInfo[4] = string.Empty;
        }

        return messageInfo;
    }

    /// <summary>
    /// For each comma-separated field name, this looks the field up in the event with one XPath
    /// pattern and then, if that finds nothing, with a second. It appends each found value followed
    /// by a fixed separator and skips fields found by neither; a null or empty configuration
    /// returns an empty string.
    /// </summary>
    private string GetNotifyWorkItemField(XmlElement eventData,string workItemField)
    {
        string names = string.Empty;
        if (!string.IsNullOrEmpty(workItemField))
        {
            string[] workItemFields = workItemField.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < workItemFields.Length; i++)
            {
                XmlNode node = eventData.SelectSingleNode(string.Format(Obfuscation.StringCipher.DecodeUtf8("sMzHFhLdlhWfZ1jARY9HFQYswQ7Vz3foXfintj5ODJ3h4FSv78CBXJXyWJRyrj+cl61XAMdyweCWY14="), workItemFields[i]));
                if (node != null)
                {
                    names = names + node.InnerText + Obfuscation.StringCipher.DecodeUtf8("yw==");
                }
                else
                {
                    node = eventData.SelectSingleNode(string.Format(Obfuscation.StringCipher.DecodeUtf8("M8Blm/MVISZaa8mceJiC8IYJuvgc9HJZ3vgnE49oum310hDWkVGBusBOE00r/ISsZYMeTJ1zD7xlJ4="), workItemFields[i]));
                    if (node != null)
                    {
                        names = names + node.InnerText + Obfuscation.StringCipher.DecodeUtf8("yw==");
                    }
                }
            }
        }
        return names;
    }

    //获取changegroup
    private string GetChangeGroup(XmlElement eventData)
    {
        // Throws NullReferenceException when the event has no matching node, since the result is
        // not checked for null.
        return eventData.SelectSingleNode(Obfuscation.StringCipher.DecodeUtf8("M8Blm/MVISZaa8mceJiC8IYJuvgc9HJZ3vgnE49oum37vMv8q8Rl6jIaI58hcuwBYW")).InnerText;
    }

    #endregion
}

// Stand-in for a Team Foundation Server and its client object model: only the members that TeamAlerts
// calls. The server's identities, groups (with their members; the administrators group has admin="true")
// and projects (id, name, uri, application groups, work item types with their fields and the fields'
// allowed values) come from one XML data file, whose path is the server
// URL given to TeamFoundationServer (a relative path is taken from the application's base folder).
// Authenticate() signs in as the credential's user when the file names it, else as the file's defaultUser;
// no password is checked. Event subscriptions are kept where the real server keeps them: table
// tbl_subscription of the TfsIntegration database on the SQL server (a folder, see SqlClient.cs) that the
// file's sqlServer attribute names, relative to the file's folder.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Xml;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation
{
    internal class ServerData
    {
        internal XmlDocument Document = new XmlDocument();
        internal string SqlServer;

        internal ServerData(string path)
        {
            Document.Load(path);
            SqlServer = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), Document.DocumentElement.GetAttribute("sqlServer"));
        }

        internal Identity Find(string xpath, QueryMembership membership)
        {
            XmlElement element = (XmlElement)Document.SelectSingleNode(xpath);
            if (element == null) return null;
            Identity identity = new Identity();
            identity.Sid = element.GetAttribute("sid");
            identity.AccountName = element.GetAttribute("account");
            identity.Domain = element.GetAttribute("domain");
            identity.DisplayName = element.GetAttribute("name");
            identity.MailAddress = element.GetAttribute("mail");
            identity.SecurityGroup = element.Name == "group";
            List<string> members = new List<string>();
            // QueryMembership.None still fills Members with the group's direct members in this
            // stub, unlike the TFS client, where None returns no membership information.
            AddMembers(element, members, membership == QueryMembership.Expanded);
            identity.Members = members.ToArray();
            return identity;
        }

        private void AddMembers(XmlElement group, List<string> members, bool expanded)
        {
            foreach (string sid in group.GetAttribute("members").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (members.Contains(sid)) continue;
                members.Add(sid);
                XmlElement member = (XmlElement)Document.SelectSingleNode("//*[@sid='" + sid + "']");
                if (expanded && member != null) AddMembers(member, members, true);
            }
        }

        // An account is named "account" or "DOMAIN\account".
        internal Identity FindAccount(string name)
        {
            // Account and domain are matched case-sensitively here, by XPath string equality,
            // whereas Windows account names resolve whatever their case.
            string account = name.Substring(name.IndexOf('\\') + 1);
            Identity identity = Find("//*[@account='" + account + "']", QueryMembership.None);
            if (identity != null && name.Contains("\\") && identity.Domain + "\\" + identity.AccountName != name) return null;
            return identity;
        }
    }
}

namespace Microsoft.TeamFoundation.Client
{
    public class TeamFoundationServer
    {
        private ServerData data;
        private ICredentials credentials;
        private Identity user;

        public TeamFoundationServer(string url) : this(url, null) { }

        public TeamFoundationServer(string url, ICredentials credentials)
        {
            // The data file is loaded at once, so a missing or malformed file throws from this
            // constructor; the TFS client's constructor only records the server URL and contacts
            // the server later.
            string path = url.StartsWith("file:") ? new Uri(url).LocalPath : url;
            data = new ServerData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
            this.credentials = credentials;
        }

        public string Name { get { return data.Document.DocumentElement.GetAttribute("name"); } }

        public void Authenticate()
        {
            NetworkCredential credential = credentials == null ? null : credentials.GetCredential(new Uri("http://localhost/"), "");
            if (credential != null && !string.IsNullOrEmpty(credential.UserName))
                user = data.FindAccount(credential.UserName);
            if (user == null)
                user = data.FindAccount(data.Document.DocumentElement.GetAttribute("defaultUser"));
        }

        public Identity AuthenticatedUserIdentity
        {
            get
            {
                if (user == null) Authenticate();
                return user;
            }
        }

        public string AuthenticatedUserDisplayName { get { return AuthenticatedUserIdentity.DisplayName; } }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IEventService)) return new EventService(data);
            if (serviceType == typeof(IGroupSecurityService)) return new GroupSecurityService(data);
            if (serviceType == typeof(ICommonStructureService)) return new CommonStructureService();
            if (serviceType == typeof(IRegistration)) return new Registration();
            if (serviceType == typeof(WorkItemStore)) return new WorkItemStore(data);
            return null;
        }
    }

    /// <summary>
    /// This stub has no members, unlike the TFS client's ICommonStructureService, which lists
    /// projects and their structure.
    /// </summary>
    internal class CommonStructureService : ICommonStructureService { }

    /// <summary>
    /// This stub has no members, unlike the TFS client's IRegistration, which returns registration
    /// entries.
    /// </summary>
    internal class Registration : IRegistration { }

    internal class GroupSecurityService : IGroupSecurityService
    {
        private ServerData data;

        internal GroupSecurityService(ServerData data) { this.data = data; }

        public Identity ReadIdentityFromSource(SearchFactor factor, string factorValue)
        {
            if (factor == SearchFactor.AdministrativeApplicationGroup)
                return data.Find("//group[@admin='true']", QueryMembership.Direct);
            if (factor == SearchFactor.AccountName)
                return data.FindAccount(factorValue);
            return ReadIdentity(factor, factorValue, QueryMembership.Direct);
        }

        public Identity ReadIdentity(SearchFactor factor, string factorValue, QueryMembership queryMembership)
        {
            if (factor == SearchFactor.Sid)
                return data.Find("//*[@sid='" + factorValue + "']", queryMembership);
            return ReadIdentityFromSource(factor, factorValue);
        }

        public Identity[] ListApplicationGroups(string projectUri)
        {
            List<Identity> groups = new List<Identity>();
            foreach (XmlElement group in data.Document.SelectNodes("//project[@uri='" + projectUri + "']/group"))
                groups.Add(data.Find("//*[@sid='" + group.GetAttribute("sid") + "']", QueryMembership.Direct));
            return groups.ToArray();
        }
    }

    internal class EventService : IEventService
    {
        private ServerData data;

        internal EventService(ServerData data) { this.data = data; }

        private SqlConnection Open()
        {
            SqlConnection connection = new SqlConnection("Data Source=" + data.SqlServer + ";Initial Catalog=TfsIntegration");
            connection.Open();
            new SqlCommand("CREATE TABLE IF NOT EXISTS tbl_subscription (id INTEGER PRIMARY KEY AUTOINCREMENT, event_type nvarchar(64), expression nvarchar(4000), subscriber nvarchar(256), delivery_type int, address nvarchar(1024), schedule int, classification nvarchar(4000))", connection).ExecuteNonQuery();
            return connection;
        }

        // The server keeps the subscriber's SID where it knows the account, else the name as given.
        private string Subscriber(string userId)
        {
            Identity identity = data.FindAccount(userId);
            return identity == null ? userId : identity.Sid;
        }

        public int SubscribeEvent(string userId, string eventType, string filterExpression, DeliveryPreference preference, string classification)
        {
            using (SqlConnection connection = Open())
            {
                SqlCommand command = new SqlCommand("INSERT INTO tbl_subscription (event_type, expression, subscriber, delivery_type, address, schedule, classification) VALUES (@event_type, @expression, @subscriber, @delivery_type, @address, @schedule, @classification); SELECT last_insert_rowid()", connection);
                command.Parameters.AddWithValue("@event_type", eventType);
                command.Parameters.AddWithValue("@expression", filterExpression);
                command.Parameters.AddWithValue("@subscriber", Subscriber(userId));
                command.Parameters.AddWithValue("@delivery_type", (int)preference.Type);
                command.Parameters.AddWithValue("@address", preference.Address);
                command.Parameters.AddWithValue("@schedule", (int)preference.Schedule);
                command.Parameters.AddWithValue("@classification", classification);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        public Subscription[] EventSubscriptions(string userId)
        {
            List<Subscription> subscriptions = new List<Subscription>();
            using (SqlConnection connection = Open())
            {
                SqlCommand command = new SqlCommand("SELECT id, event_type, expression, subscriber, delivery_type, address, schedule, classification FROM tbl_subscription WHERE subscriber = @subscriber ORDER BY id", connection);
                command.Parameters.AddWithValue("@subscriber", Subscriber(userId));
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Subscription subscription = new Subscription();
                        subscription.ID = Convert.ToInt32(reader[0]);
                        subscription.EventType = Convert.ToString(reader[1]);
                        subscription.ConditionString = Convert.ToString(reader[2]);
                        subscription.Subscriber = Convert.ToString(reader[3]);
                        subscription.DeliveryPreference = new DeliveryPreference();
                        subscription.DeliveryPreference.Type = (DeliveryType)Convert.ToInt32(reader[4]);
                        subscription.DeliveryPreference.Address = Convert.ToString(reader[5]);
                        subscription.DeliveryPreference.Schedule = (DeliverySchedule)Convert.ToInt32(reader[6]);
                        subscription.Tag = Convert.ToString(reader[7]);
                        subscriptions.Add(subscription);
                    }
                }
            }
            return subscriptions.ToArray();
        }

        public void UnsubscribeEvent(int subscriptionId)
        {
            using (SqlConnection connection = Open())
            {
                SqlCommand command = new SqlCommand("DELETE FROM tbl_subscription WHERE id = @id", connection);
                command.Parameters.AddWithValue("@id", subscriptionId);
                command.ExecuteNonQuery();
            }
        }
    }
}

namespace Microsoft.TeamFoundation.Server
{
    public enum SearchFactor { Sid, AccountName, DistinguishedName, AdministrativeApplicationGroup, ServiceApplicationGroup, EveryoneApplicationGroup }

    public enum QueryMembership { None, Direct, Expanded }

    public enum DeliveryType { EmailHtml, EmailPlaintext, Soap }

    public enum DeliverySchedule { Immediate, Daily, Weekly }

    [Serializable]
    public class Identity
    {
        public string Sid { get; set; }
        public string AccountName { get; set; }
        public string Domain { get; set; }
        public string DisplayName { get; set; }
        public string MailAddress { get; set; }
        public bool SecurityGroup { get; set; }
        public string[] Members { get; set; }
    }

    [Serializable]
    public class DeliveryPreference
    {
        public DeliveryType Type { get; set; }
        public string Address { get; set; }
        public DeliverySchedule Schedule { get; set; }
    }

    [Serializable]
    public class Subscription
    {
        public int ID { get; set; }
        public string EventType { get; set; }
        public string ConditionString { get; set; }
        public string Subscriber { get; set; }
        public DeliveryPreference DeliveryPreference { get; set; }
        public string Tag { get; set; }
    }

    // The subscription that a SOAP delivery is for, as the server passes it to Notify.
    public class SubscriptionInfo
    {
        public int ID { get; set; }
    }

    public interface IGroupSecurityService
    {
        Identity ReadIdentityFromSource(SearchFactor factor, string factorValue);
        Identity ReadIdentity(SearchFactor factor, string factorValue, QueryMembership queryMembership);
        Identity[] ListApplicationGroups(string projectUri);
    }

    public interface IEventService
    {
        int SubscribeEvent(string userId, string eventType, string filterExpression, DeliveryPreference preference, string classification);
        Subscription[] EventSubscriptions(string userId);
        void UnsubscribeEvent(int subscriptionId);
    }

    public interface ICommonStructureService { }

    public interface IRegistration { }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItemStore
    {
        private ProjectCollection projects = new ProjectCollection();

        internal WorkItemStore(ServerData data)
        {
            foreach (XmlElement element in data.Document.SelectNodes("//project"))
            {
                Project project = new Project(Convert.ToInt32(element.GetAttribute("id")), element.GetAttribute("name"), new Uri(element.GetAttribute("uri")));
                foreach (XmlElement typeElement in element.SelectNodes("workItemType"))
                {
                    WorkItemType type = new WorkItemType { Name = typeElement.GetAttribute("name") };
                    foreach (XmlElement field in typeElement.SelectNodes("field"))
                        type.FieldDefinitions.Add(new FieldDefinition { Name = field.GetAttribute("name"), ReferenceName = field.GetAttribute("refname"),
                            AllowedValues = new List<string>(field.GetAttribute("values").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) });
                    project.WorkItemTypes.Add(type);
                }
                projects.Add(project);
            }
        }

        public ProjectCollection Projects { get { return projects; } }
    }

    public class ProjectCollection : List<Project>
    {
        /// <summary>
        /// A project name or id that is not in the data file gives null in this stub, where the TFS
        /// client's ProjectCollection throws.
        /// </summary>
        public Project this[string projectName] { get { return Find(delegate(Project p) { return p.Name == projectName; }); } }

        public bool Contains(string projectName) { return this[projectName] != null; }

        public Project GetById(int id) { return Find(delegate(Project p) { return p.Id == id; }); }
    }

    public class Project
    {
        internal Project(int id, string name, Uri uri)
        {
            Id = id;
            Name = name;
            Uri = uri;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public Uri Uri { get; private set; }
        public List<WorkItemType> WorkItemTypes { get; } = new List<WorkItemType>();
    }

    public class WorkItemType
    {
        public string Name { get; set; }
        public List<FieldDefinition> FieldDefinitions { get; } = new List<FieldDefinition>();
    }

    public class FieldDefinition
    {
        public string Name { get; set; }
        public string ReferenceName { get; set; }
        public List<string> AllowedValues { get; set; }
    }
}

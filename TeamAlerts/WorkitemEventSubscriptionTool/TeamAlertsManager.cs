namespace WorkitemEventSubscriptionTool
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using Microsoft.TeamFoundation.Client;
    using Microsoft.TeamFoundation.Server;
    using Microsoft.TeamFoundation.WorkItemTracking.Client;

    /// <summary>
    /// Subscription Manager Instance
    /// </summary>
    [Serializable]
    public class TeamAlertsManager
    {
        #region Private Fields

        /// <summary>
        /// User domain
        /// </summary>
        private string userDomain;

        /// <summary>
        /// Subscription templates
        /// </summary>
        private List<SubscriptionTemplate> presetSubscriptions = new List<SubscriptionTemplate>();

        /// <summary>
        /// TFS Server
        /// </summary>
        private TeamFoundationServer serverFoundation = null;

        /// <summary>
        /// CSS proxy
        /// </summary>
        private ICommonStructureService cssProxy = null;

        /// <summary>
        /// Event service proxy
        /// </summary>
        private IEventService eventService = null;

        /// <summary>
        /// Group service proxy
        /// </summary>
        private IGroupSecurityService groupSecurity = null;

        /// <summary>
        /// Registration service service proxy
        /// </summary>
        private IRegistration registrationEntry = null;

        /// <summary>
        /// WorkItem storage
        /// </summary>
        private WorkItemStore workItemStorage = null;

        /// <summary>
        /// Administrator mode
        /// </summary>
        private bool isAdminSession = false;

        #endregion

        /// <summary>
        /// Initializes a new instance of the TeamAlertsManager class.
        /// </summary>
        public TeamAlertsManager()
        {
            this.InitializeSubscriptionPresets();
        }

        /// <summary>
        /// Gets or sets PresetSubscriptionsView.
        /// </summary>
        public List<SubscriptionTemplate> PresetSubscriptionsView
        {
            get { return this.presetSubscriptions; }
            set { this.presetSubscriptions = value; }
        }

        /// <summary>
        /// Initialize preset subscriptions
        /// </summary>
        private void InitializeSubscriptionPresets()
        {
            this.presetSubscriptions.Add(new SubscriptionTemplate(StringEncoding.StringDecoder.DecodeUtf8("N22ey4Esj-C6yOImgeK"), StringEncoding.StringDecoder.DecodeUtf8("Qy0NDASqtyqJBhi-yinJiuDT-qOD1RuHpuXyyqvLlIkhLA03ihIdKeiXIuzW2e_k6vHcsoh84oDa4e2xGSEt8Yb2r6zb")));
            this.presetSubscriptions.Add(new SubscriptionTemplate(StringEncoding.StringDecoder.DecodeUtf8("OcGy5obQlcSqztWLjg"), StringEncoding.StringDecoder.DecodeUtf8("VersXRnFiN2JH6nqcW0DzNiS04XZz4rL6-ytxpfk4Z5f7p_z6Ofw6NLb0N2ZsrTVr5SvBPekB")));
            this.presetSubscriptions.Add(new SubscriptionTemplate(StringEncoding.StringDecoder.DecodeUtf8("NtG33ck"), StringEncoding.StringDecoder.DecodeUtf8("LE92zJUAwtMMNFx7eMKo1PPHj4Hc1aQUBz5rVv0s8qXn16SNLqs0L0kgmK0RyPPeirkNO_K-MUrj9M2E3c_1N1F0xBJ")));
        }

        /// <summary>
        /// Find event by event name
        /// </summary>
        /// <param name="name">Event name</param>
        public SubscriptionTemplate GetSubscriptionTemplateByName(string name)
        {
            return this.PresetSubscriptionsView.Find(delegate(SubscriptionTemplate sub) { return sub.Name == name; });
        }

        /// <summary>
        /// Get full list of available TFS groups
        /// </summary>
        /// <param name="projectId">Project that asks for</param>
        /// <returns>Array of groups</returns>
        public Identity[] GetProjectGroups(int projectId)
        {
            Identity[] groups = new Identity[] { };

            // Get TFS applications.
            // We don't need standard TFS groups to be included,
            // because they are used rarely to subscribe to alerts

            if (projectId != -1)
            {
                Project project = this.WorkItemStorage.Projects.GetById(projectId);
                if (project != null)
                {
                    groups = this.GroupSecurity.ListApplicationGroups(project.Uri.ToString());
                }
            }

            return this.BubbleSort(groups);
        }

        /// <summary>
        /// Get the members of a project: the people in its application groups
        /// </summary>
        /// <param name="projectId">Project that asks for</param>
        /// <returns>List of members</returns>
        public List<Identity> GetProjectMembersList(int projectId)
        {
            List<Identity> members = new List<Identity>();
            foreach (Identity group in this.GetProjectGroups(projectId))
            {
                foreach (Identity member in this.GetGroupMembers(group))
                {
                    if (!members.Exists(delegate(Identity m) { return m.Sid == member.Sid; }))
                    {
                        members.Add(member);
                    }
                }
            }

            return members;
        }

        /// <summary>
        /// Get the people in a group, its nested groups expanded
        /// </summary>
        /// <param name="group">Group</param>
        /// <returns>Array of people</returns>
        private List<Identity> GetGroupMembers(Identity group)
        {
            List<Identity> members = new List<Identity>();
            foreach (string sid in this.GroupSecurity.ReadIdentity(SearchFactor.Sid, group.Sid, QueryMembership.Expanded).Members)
            {
                Identity member = this.GroupSecurity.ReadIdentity(SearchFactor.Sid, sid, QueryMembership.None);
                if (member != null && !member.SecurityGroup)
                {
                    members.Add(member);
                }
            }

            return members;
        }

        /// <summary>
        /// Get the e-mail addresses of the members of the selected project groups
        /// </summary>
        /// <param name="projectId">Project that asks for</param>
        /// <param name="groups">Display names of the groups</param>
        /// <returns>Addresses, each followed by a comma</returns>
        public string GetSelectedGroupsEmails(int projectId, string[] groups)
        {
            string emails = string.Empty;
            foreach (Identity group in this.GetProjectGroups(projectId))
            {
                if (Array.IndexOf(groups, group.DisplayName) >= 0)
                {
                    foreach (Identity member in this.GetGroupMembers(group))
                    {
                        if (!string.IsNullOrEmpty(member.MailAddress))
                        {
                            emails += member.MailAddress + ",";
                        }
                    }
                }
            }

            return emails;
        }

        /// <summary>
        /// Get the e-mail addresses of the named project members
        /// </summary>
        /// <param name="projectId">Project that asks for</param>
        /// <param name="names">Display names of the people</param>
        /// <returns>Addresses, each followed by a comma</returns>
        public string GetSelectedMembersEmails(int projectId, string[] names)
        {
            string emails = string.Empty;
            foreach (Identity member in this.GetProjectMembersList(projectId))
            {
                if (Array.IndexOf(names, member.DisplayName) >= 0 && !string.IsNullOrEmpty(member.MailAddress))
                {
                    emails += member.MailAddress + ",";
                }
            }

            return emails;
        }

        /// <summary>
        /// Sort groups by display name
        /// </summary>
        /// <param name="input">Array to sort</param>
        /// <returns>Array of groups</returns>
        private Identity[] BubbleSort(Identity[] input)
        {
            for (int i = 0; i < input.Length; ++i)
            {
                for (int j = 0; j < input.Length; ++j)
                {
                    if (string.Compare(input[i].DisplayName, input[j].DisplayName) < 0)
                    {
                        Identity temp = input[j];
                        input[j] = input[i];
                        input[i] = temp;
                    }
                }
            }

            return input;
        }

        /// <summary>
        /// Get custom subscription title
        /// </summary>
        /// <param name="tag">XML Tag</param>
        /// <returns>Subscription title</returns>
        public string GetSubscriptionTitle(string tag)
        {
            string title = string.Empty;
            if (tag != string.Empty)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(tag);
                    if (doc.HasChildNodes)
                    {
                        title = doc.FirstChild.Attributes[StringEncoding.StringDecoder.DecodeUtf8("PzadSafWMZWAQiB99IRhss")].Value;
                    }
                }
                catch (Exception)
                {
                    // well at least we tried..
                }
            }

            return title;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the session is an administrator session.
        /// </summary>
        public bool IsAdminSession
        {
            get { return this.isAdminSession; }
            set { this.isAdminSession = value; }
        }

        /// <summary>
        /// Gets or sets Server.
        /// </summary>
        public TeamFoundationServer Server
        {
            get { return this.serverFoundation; }
            set { this.serverFoundation = value; }
        }

        /// <summary>
        /// Gets or sets CSSProxy.
        /// </summary>
        public ICommonStructureService CSSProxy
        {
            get { return this.cssProxy; }
            set { this.cssProxy = value; }
        }

        /// <summary>
        /// Gets or sets EventService.
        /// </summary>
        public IEventService EventService
        {
            get { return this.eventService; }
            set { this.eventService = value; }
        }

        /// <summary>
        /// Gets or sets GroupSecurity.
        /// </summary>
        public IGroupSecurityService GroupSecurity
        {
            get { return this.groupSecurity; }
            set { this.groupSecurity = value; }
        }

        /// <summary>
        /// Gets or sets RegistrationEntry.
        /// </summary>
        public IRegistration RegistrationEntry
        {
            get { return this.registrationEntry; }
            set { this.registrationEntry = value; }
        }

        /// <summary>
        /// Gets or sets WorkItemStorage.
        /// </summary>
        public WorkItemStore WorkItemStorage
        {
            get { return this.workItemStorage; }
            set { this.workItemStorage = value; }
        }

        /// <summary>
        /// Gets or sets UserDomain.
        /// </summary>
        public string UserDomain
        {
            get { return this.userDomain; }
            set { this.userDomain = value; }
        }

        /// <summary>
        /// Establishes a connection with TFS Server
        /// </summary>
        public void ConnectServer()
        {
            if (this.serverFoundation != null)
            {
                try
                {
                    this.eventService = (IEventService)this.serverFoundation.GetService(typeof(IEventService));
                    this.cssProxy = (ICommonStructureService)this.serverFoundation.GetService(typeof(ICommonStructureService));
                    this.registrationEntry = (IRegistration)this.serverFoundation.GetService(typeof(IRegistration));
                    this.workItemStorage = (WorkItemStore)this.serverFoundation.GetService(typeof(WorkItemStore));
                    this.groupSecurity = (IGroupSecurityService)this.serverFoundation.GetService(typeof(IGroupSecurityService));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Subscription template
        /// </summary>
        public class SubscriptionTemplate
        {
            /// <summary>
            /// Template name
            /// </summary>
            private string name;

            /// <summary>
            /// Template expression
            /// </summary>
            private string expression;

            /// <summary>
            /// Gets name of template
            /// </summary>
            public string Name
            {
                get { return this.name; }
                set { this.name = value; }
            }

            /// <summary>
            /// Gets XPath predicate
            /// </summary>
            public string Expression
            {
                get { return this.expression; }
                set { this.expression = value; }
            }

            /// <summary>
            /// Initializes a new instance of the TeamAlertsManager.SubscriptionTemplate class.
            /// </summary>
            /// <param name="name">Name of subscription</param>
            /// <param name="xpath">An expression to match</param>
            public SubscriptionTemplate(string name, string xpath)
            {
                this.name = name;
                this.expression = xpath;
            }
        }
    }
}

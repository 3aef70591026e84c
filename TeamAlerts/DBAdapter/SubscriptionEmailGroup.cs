using System;

namespace DBAdapter
{
    /// <summary>
    /// Who gets the mail of one subscription: project user groups, work item fields naming people and
    /// e-mail addresses, signed by RH. The record of subscription 0 holds the trial's start date.
    /// </summary>
    [Serializable]
    public class SubscriptionEmailGroup
    {
        public SubscriptionEmailGroup(int subscriptionId, string projectUserGroups, string workitemFields, string emails, DateTime dateCreated, string rh)
        {
            SubscriptionId = subscriptionId;
            ProjectUserGroups = projectUserGroups;
            WorkitemFields = workitemFields;
            Emails = emails;
            DateCreated = dateCreated;
            RH = rh;
        }

        public int Id { get; set; }
        public int SubscriptionId { get; set; }
        public string ProjectUserGroups { get; set; }
        public string WorkitemFields { get; set; }
        public string Emails { get; set; }
        public DateTime DateCreated { get; set; }
        public string RH { get; set; }
    }
}

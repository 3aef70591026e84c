namespace WorkitemEventSubscriptionTool
{
    using System.Collections.Generic;

    using Microsoft.TeamFoundation.Server;
    using Microsoft.TeamFoundation.WorkItemTracking.Client;

    /// <summary>
    /// Work item fields of a project
    /// </summary>
    public class FieldManager
    {
        /// <summary>
        /// Manager connected to the server
        /// </summary>
        private TeamAlertsManager manager;

        /// <summary>
        /// Initializes a new instance of the FieldManager class.
        /// </summary>
        /// <param name="manager">Manager connected to the server</param>
        public FieldManager(TeamAlertsManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Get the fields of a project that name people: each field with those of its allowed values that are project members
        /// </summary>
        /// <param name="memberEmails">Project members' addresses by name</param>
        /// <param name="projectId">Project that asks for</param>
        /// <param name="members">Project members</param>
        /// <returns>Allowed members by field name; none for project -1</returns>
        public Dictionary<string, string[]> GetAllowedProjectFields(Dictionary<string, string> memberEmails, int projectId, List<Identity> members)
        {
            Dictionary<string, string[]> fields = new Dictionary<string, string[]>();
            Project project = projectId == -1 ? null : this.manager.WorkItemStorage.Projects.GetById(projectId);
            if (project == null)
            {
                return fields;
            }

            foreach (WorkItemType type in project.WorkItemTypes)
            {
                foreach (FieldDefinition field in type.FieldDefinitions)
                {
                    List<string> people = new List<string>();
                    foreach (string value in field.AllowedValues)
                    {
                        if (memberEmails.ContainsKey(value) || members.Exists(delegate(Identity member) { return member.DisplayName == value; }))
                        {
                            people.Add(value);
                        }
                    }

                    if (people.Count > 0 && !fields.ContainsKey(field.Name))
                    {
                        fields.Add(field.Name, people.ToArray());
                    }
                }
            }

            return fields;
        }
    }
}

/*
 * Reads and writes the SubscriptionEmailGroup table, looked up by SubscriptionId, and reads
 * subscriptions from the TFS table tbl_subscription, all through one shared instance. Each call
 * opens its own connection from the TfsIntegrationConnectionString setting, runs one parameterized
 * command and disposes the connection when its using block ends, so nothing is kept between calls.
 * Execute binds every property of a group by name, so the insert and the update share the same
 * seven parameters.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using Microsoft.TeamFoundation.Server;

namespace DBAdapter
{
    /// <summary>
    /// The subscriptions' e-mail groups, and the TFS server's own subscriptions, in the TfsIntegration
    /// database that the connection string TfsIntegrationConnectionString names.
    /// </summary>
    public class DBAdapter
    {
        /// <summary>
        /// Created once when the class is initialized; with no per-call state, every caller can
        /// share it.
        /// </summary>
        private static readonly DBAdapter instance = new DBAdapter();

        public static DBAdapter Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The returned command's connection is already open, and the caller owns it: each method
        /// here disposes it with using (command.Connection). If the connection string entry is
        /// missing, the indexer gives null and reading ConnectionString throws
        /// NullReferenceException.
        /// </summary>
        private SqlCommand Command(string commandText)
        {
            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["TfsIntegrationConnectionString"].ConnectionString);
            connection.Open();
            return new SqlCommand(commandText, connection);
        }

        /// <summary>
        /// All seven properties are bound, whichever ones the statement uses. A null string
        /// property becomes a parameter with a null Value, which SqlClient treats as not supplied,
        /// so the command fails instead of storing NULL.
        /// </summary>
        private void Execute(string commandText, SubscriptionEmailGroup group)
        {
            SqlCommand command = Command(commandText);
            using (command.Connection)
            {
                command.Parameters.AddWithValue("@Id", group.Id);
                command.Parameters.AddWithValue("@SubscriptionId", group.SubscriptionId);
                command.Parameters.AddWithValue("@DateCreated", group.DateCreated);
                command.Parameters.AddWithValue("@ProjectUserGroups", group.ProjectUserGroups);
                command.Parameters.AddWithValue("@WorkitemFields", group.WorkitemFields);
                command.Parameters.AddWithValue("@Emails", group.Emails);
                command.Parameters.AddWithValue("@RH", group.RH);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The trial's record: the e-mail group of subscription 0, or null before the first request.
        /// </summary>
        public SubscriptionEmailGroup GetSubs0()
        {
            return GetSubscriptionEmailGroup(0);
        }

        public SubscriptionEmailGroup GetSubscriptionEmailGroup(int subscriptionId)
        {
            // Only the first matching row is read, so any further rows with the same
            // SubscriptionId are ignored, and no row gives null.
            SqlCommand command = Command("SELECT Id, SubscriptionId, ProjectUserGroups, WorkitemFields, Emails, DateCreated, RH FROM SubscriptionEmailGroup WHERE SubscriptionId = @SubscriptionId");
            using (command.Connection)
            {
                command.Parameters.AddWithValue("@SubscriptionId", subscriptionId);
                using (IDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read()) return null;
                    // Ordinals follow the SELECT list, not the constructor's order: column 5
                    // (DateCreated) becomes dateCreated and column 6 becomes rh. A NULL in any of
                    // these columns makes GetString or GetDateTime throw.
                    SubscriptionEmailGroup group = new SubscriptionEmailGroup(reader.GetInt32(1), reader.GetString(2), reader.GetString(3), reader.GetString(4), reader.GetDateTime(5), reader.GetString(6));
                    // Id is set afterwards because the constructor does not take it.
                    group.Id = reader.GetInt32(0);
                    return group;
                }
            }
        }

        public void AddSubscriptionEmailGroup(SubscriptionEmailGroup group)
        {
            // Id is inserted from group.Id, which stays 0 for a group just built by the
            // constructor unless the caller sets it.
            Execute("INSERT INTO SubscriptionEmailGroup (Id, SubscriptionId, DateCreated, ProjectUserGroups, WorkitemFields, Emails, RH) VALUES (@Id, @SubscriptionId, @DateCreated, @ProjectUserGroups, @WorkitemFields, @Emails, @RH)", group);
        }

        public void UpdateSubscriptionEmailGroup(SubscriptionEmailGroup group)
        {
            // Rows are matched by SubscriptionId, so every row of that subscription is rewritten,
            // Id included, while SubscriptionId itself is left unchanged. If no row matches,
            // nothing changes and no error is raised.
            Execute("UPDATE SubscriptionEmailGroup SET Id = @Id, DateCreated = @DateCreated, ProjectUserGroups = @ProjectUserGroups, WorkitemFields = @WorkitemFields, Emails = @Emails, RH = @RH WHERE SubscriptionId = @SubscriptionId", group);
        }

        public void RemoveSubscriptionEmailGroup(int subscriptionId)
        {
            // Deletes every row of the subscription; when there is none, nothing is deleted and no
            // error is raised.
            SqlCommand command = Command("DELETE FROM SubscriptionEmailGroup WHERE SubscriptionId = @SubscriptionId");
            using (command.Connection)
            {
                command.Parameters.AddWithValue("@SubscriptionId", subscriptionId);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads a subscription from the TFS server's own table; its ID is -1 when there is none.
        /// </summary>
        public Subscription GetSubscriptionByID(int subscriptionId)
        {
            Subscription subscription = new Subscription();
            // -1 marks "not found", so callers test ID rather than null; the other properties then
            // keep their defaults.
            subscription.ID = -1;
            SqlCommand command = Command("SELECT id, event_type, expression, subscriber, delivery_type, address, classification FROM tbl_subscription WHERE id = @id");
            using (command.Connection)
            {
                command.Parameters.AddWithValue("@id", subscriptionId);
                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Columns are read by position in the SELECT list. Convert.ToString turns
                        // a NULL column into an empty string, but a NULL in id or delivery_type
                        // makes Convert.ToInt32 throw.
                        subscription.ID = Convert.ToInt32(reader[0]);
                        subscription.EventType = Convert.ToString(reader[1]);
                        subscription.ConditionString = Convert.ToString(reader[2]);
                        subscription.Subscriber = Convert.ToString(reader[3]);
                        subscription.DeliveryPreference = new DeliveryPreference();
                        // The stored integer is cast straight to DeliveryType, so it must match
                        // the enum's numeric values.
                        subscription.DeliveryPreference.Type = (DeliveryType)Convert.ToInt32(reader[4]);
                        subscription.DeliveryPreference.Address = Convert.ToString(reader[5]);
                        subscription.Tag = Convert.ToString(reader[6]);
                    }
                }
            }
            return subscription;
        }
    }
}

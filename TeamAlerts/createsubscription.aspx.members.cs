/*
 * Gathers the create-subscription form's choices and turns them into a TFS event subscription plus
 * its stored e-mail group. The grid helpers read and set checkboxes by matching each row's label
 * text, so saved group and field names can be checked again. btnSubscribe_Click picks the delivery
 * type, replaces any edited subscription, subscribes the built condition, then stores the signed
 * group and redirects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.TeamFoundation.Server;
using TeamAlerts.Strings;
using TeamAlertsSecurityProvider;
using DBAdapter;

public partial class CreateSubscription
{
    /// <summary>
    /// The project members' e-mail addresses by name
    /// </summary>
    private Dictionary<string, string> GetProjectMemberEmails()
    {
        Dictionary<string, string> emails = new Dictionary<string, string>();
        foreach (Identity member in ProjectMembers)
        {
            // The first member with a given display name wins; later ones with the same name are
            // skipped, so Add never throws on a duplicate key.
            if (!emails.ContainsKey(member.DisplayName))
                emails.Add(member.DisplayName, member.MailAddress);
        }
        return emails;
    }

    /// <summary>
    /// The names of the checked rows of a grid whose first column is the checkbox and second the name
    /// </summary>
    private static List<string> GetCheckedNames(GridView grid)
    {
        List<string> names = new List<string>();
        foreach (GridViewRow row in grid.Rows)
        {
            // Takes the first CheckBox in cell 0 and the first Label in cell 1; a row lacking
            // either makes First throw InvalidOperationException.
            if (row.Cells[0].Controls.OfType<CheckBox>().First().Checked)
                names.Add(row.Cells[1].Controls.OfType<Label>().First().Text);
        }
        return names;
    }

    private static void CheckNames(GridView grid, string[] names)
    {
        // Matching is exact and case-sensitive on the label text, and rows whose names are not in
        // the array are unchecked, so earlier choices are cleared.
        foreach (GridViewRow row in grid.Rows)
            row.Cells[0].Controls.OfType<CheckBox>().First().Checked = names.Contains(row.Cells[1].Controls.OfType<Label>().First().Text);
    }

    private string[] GetSelectedGroups()
    {
        return GetCheckedNames(grdGroups).ToArray();
    }

    /// <summary>
    /// The addresses of the project members that the selected fields allow
    /// </summary>
    private string GetEmails()
    {
        string emails = string.Empty;
        // Every address is followed by a comma, so a non-empty result ends with one, and nothing
        // removes an address that two checked fields both give.
        foreach (string field in GetCheckedNames(grdFields))
        {
            foreach (string email in FilterUsers(field).Values)
                emails += email + ",";
        }
        return emails;
    }

    private void SelectGroups(string[] groups)
    {
        CheckNames(grdGroups, groups);
    }

    private void SelectFields(string[] fields)
    {
        CheckNames(grdFields, fields);
    }

    /// <summary>
    /// Subscribes the condition's event through the TFS event service, in place of the edited subscription,
    /// and stores its e-mail group signed for the trial.
    /// </summary>
    protected void btnSubscribe_Click(object sender, ImageClickEventArgs e)
    {
        string address = GetRecipientEmails();
        DeliveryPreference preference = new DeliveryPreference();
        preference.Schedule = DeliverySchedule.Immediate;
        preference.Address = address;
        // With SOAP delivery the address becomes the service URL, so the e-mail check below is
        // skipped.
        if (ddlFormat.SelectedValue == "oOxkNw==")
        {
            preference.Type = DeliveryType.Soap;
            preference.Address = txtServiceUrl.Text;
        }
        else if (!IsValidEmail(address))
        {
            lblError.Visible = true;
            return;
        }
        else
        {
            // Only the one format value compared here gives HTML mail; any other value gives plain
            // text.
            preference.Type = ddlFormat.SelectedValue == "ssriRkv91BiG" ? DeliveryType.EmailHtml : DeliveryType.EmailPlaintext;
        }

        Identity user = TFSManager.Server.AuthenticatedUserIdentity;
        // In admin mode the subscriber is the domain plus one fixed decrypted string; otherwise it
        // is the domain, another decrypted string and the account name.
        string subscriber = user.Domain + (adminMode ? string_constants.DecryptUtf8("m+EGCmvDeISKAV8=") : string_constants.DecryptUtf8("mw==") + user.AccountName);
        // Escaping the name keeps the tag well-formed XML even if the name holds quotes,
        // ampersands or angle brackets.
        string tag = "<Subscription " + StringEncoding.StringDecoder.DecodeUtf8("PzadSafWMZWAQiB99IRhss") + "=\"" + SecurityElement.Escape(XPathBuilderControl1.SubscriptionName) + "\" />";
        // An edit is done as unsubscribe then subscribe, so the subscription gets a new ID; the
        // old e-mail group is removed because groups are keyed by subscription ID.
        if (currentSubscriptionId != 0)
        {
            TFSManager.EventService.UnsubscribeEvent(currentSubscriptionId);
            DBAdapter.DBAdapter.Instance.RemoveSubscriptionEmailGroup(currentSubscriptionId);
        }
        int id = TFSManager.EventService.SubscribeEvent(subscriber, "WorkItemChangedEvent", GeneratedXPath, preference, tag);

        // The group is keyed by the ID that SubscribeEvent returned. RH starts empty and is set
        // next from the finished group and subscription 0's date.
        SubscriptionEmailGroup group = new SubscriptionEmailGroup(id, string.Join("yxU=", GetSelectedGroups()), string.Join("yxU=", GetCheckedNames(grdFields).ToArray()),
            txtEmail.Text.Replace("6rE=", "yxU="), GetNormalDate(DateTime.Now), "");
        // GetSubs0 gives null while subscription 0 has no record, and reading DateCreated then
        // throws NullReferenceException.
        group.RH = Convert.ToBase64String(new SecurityProvider().GetSubsNHash(DBAdapter.DBAdapter.Instance.GetSubs0().DateCreated, group));
        DBAdapter.DBAdapter.Instance.AddSubscriptionEmailGroup(group);
        Response.Redirect("fb1vUh3wixAjCTUzmiVOaFkobcE=");
    }
}

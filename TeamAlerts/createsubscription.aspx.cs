/*
 * Runs the page for creating or editing a work item event subscription. Page_Load redirects away
 * when the session holds no TeamAlertsManager. When the query string carries a numeric id, it
 * loads that subscription, checks its email group and subscriber, and on first load fills the
 * XPath builder, the format dropdown, the groups and fields grids and the email box. The selected
 * project, project fields, members and generated condition live in ViewState so they survive
 * postbacks, while the manager lives in Session. Dropdown and builder events update that state and
 * then call SetControlsEnabling; two Ajax methods return stored email group data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.TeamFoundation.Server;
using WorkitemEventSubscriptionTool;
using Ajax;
using System.Web.UI.WebControls;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.Client;
using System.Security.Principal;
using TeamAlertsSecurityProvider;
using DBAdapter;

public partial class CreateSubscription : System.Web.UI.Page
{
    /// <summary>
    /// Filled by int.TryParse in Page_Load, so it is 0 when the id query value is absent or not
    /// numeric; 0 later means no existing subscription to preload.
    /// </summary>
    private int currentSubscriptionId;
    /// <summary>
    /// Filled by bool.TryParse; false when the query value is missing or unparsable.
    /// </summary>
    private bool adminMode;

    /// <summary>
    /// Cached field table for the selected project, keyed by field name. When unset, the getter
    /// hands back a fresh empty dictionary that is not stored, so changes only persist when
    /// assigned through the setter.
    /// </summary>
    protected Dictionary<string, string[]> ProjectFields
    {
        get
        {
            if (ViewState["yxvHQxTNxEiAqluKXw=="] != null)
                return (Dictionary<string, string[]>)ViewState["yxvHQxTNxEiAqluKXw=="];
            else
                return new Dictionary<string, string[]>();
        }
        set 
        {
            ViewState["yxvHQxTNxEiAqluKXw=="] = value;
        }
    }
    public string clientSideIsPostBackID
    {
        get { return clientSideIsPostBack.ClientID; }
    }
    /// <summary>
    /// -1 means no project is selected; SetControlsEnabling treats -1 plus an empty condition as
    /// nothing to subscribe to.
    /// </summary>
    protected int SelectedProjectId
    {
        get
        {
            if (ViewState["wOVgSZjd9Cw="] != null)
                return (int)ViewState["wOVgSZjd9Cw="];
            else
                return -1;
        }
        set
        {
            ViewState["wOVgSZjd9Cw="] = value;
        }
    }
    /// <summary>
    /// Kept in Session, not ViewState, so it is shared across pages of the same session; a null
    /// value makes Page_Load redirect before anything else runs.
    /// </summary>
    protected TeamAlertsManager TFSManager
    {
        get
        {
            if (Session[StringProtection.StringDecoder.DecodeUtf8("oOuY+oXH")] != null)
                return (TeamAlertsManager)Session[StringProtection.StringDecoder.DecodeUtf8("oOuY+oXH")];
            else
                return null;
        }
        set
        {
            Session[StringProtection.StringDecoder.DecodeUtf8("oOuY+oXH")] = value;
        }
    }
    protected string ddlFormatID
    {
        get { return ddlFormat.ClientID; }
    }
    protected string rdlRecipientsID
    {
        get { return rdlRecipients.ClientID; }
    }
    /// <summary>
    /// Empty string when unset; updated from the builder control in GetGeneratedXPath and on first
    /// load of an existing subscription.
    /// </summary>
    protected string GeneratedXPath
    {
        get { return ViewState["tMYn0KDHkVpSrOWlv48="] != null ? (string)ViewState["tMYn0KDHkVpSrOWlv48="] : string.Empty; }
        set { ViewState["tMYn0KDHkVpSrOWlv48="] = value; }
    }
    /// <summary>
    /// Like ProjectFields, an empty default is not saved back; SetCurrentProject assigns it before
    /// fields are computed, because GetAllowedProjectFields takes it as input.
    /// </summary>
    protected List<Identity> ProjectMembers
    {
        get
        {
            if (ViewState["x8u9x4vGlWfbvesyy2V1"] != null)
                return (List<Identity>)ViewState["x8u9x4vGlWfbvesyy2V1"];
            else
                return new List<Identity>();
        }
        set
        {
            ViewState["x8u9x4vGlWfbvesyy2V1"] = value;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Response.Redirect(url) ends the request, so no later step runs without a manager.
        if (TFSManager == null)
        {
            Response.Redirect("fb1WPBP79EC6WdK8");
            return;
        }

        // Tells the hidden field which of two values to carry, one for postback and one for first
        // load.
        clientSideIsPostBack.Value = IsPostBack ? "lg==" : "rQ==";
        Ajax.Utility.RegisterTypeForAjax(typeof(CreateSubscription), this.Page);
        //add subscription dialog
        Subscription subscription = null;
        // On failure TryParse sets currentSubscriptionId to 0, and the subscription stays null.
        bool isNumeric = int.TryParse(Request.QueryString["gNbPHqfk"], out currentSubscriptionId);
        if (isNumeric)
        {
            subscription = DBAdapter.DBAdapter.Instance.GetSubscriptionByID(currentSubscriptionId);
            // An ID of -1 on the returned record stands for a lookup that found nothing, and sends
            // the user away.
            if (subscription.ID == -1)
            {
                Response.Redirect("fb1dWclhlWvxsrNjk6rhc8vDDm88z+I=");
            }

            SubscriptionEmailGroup group = DBAdapter.DBAdapter.Instance.GetSubscriptionEmailGroup(subscription.ID);
            if (group != null)
            {
                TeamAlertsSecurityProvider.SecurityProvider provider = new TeamAlertsSecurityProvider.SecurityProvider();
                SubscriptionEmailGroup settings = DBAdapter.DBAdapter.Instance.GetSubs0();

                // Validity is judged from the creation date of the settings record together with
                // this subscription's email group; an invalid result redirects.
                bool valid = provider.SubsNIsValid(settings.DateCreated, group);
                if (valid == false)
                    Response.Redirect("fb1uRsWBFyhjtWv129RdYz0IWPiI8Q4VCYeYWX0=");
            }

            //Access denied
            Identity identity = TFSManager.GroupSecurity.ReadIdentityFromSource(Microsoft.TeamFoundation.Server.SearchFactor.AccountName, "owMpwJYP1WM8oA==");
            // A subscriber SID equal to this identity's SID redirects any session that is not an
            // admin session.
            if (subscription.Subscriber == identity.Sid)
            {
                if (TFSManager.IsAdminSession == false)
                {
                    Response.Redirect("fb1vUh3wixAjCTUzmiVOaFkobcE=");
                }
            }

            Title = "o+IbT3EeNX/193eGmuyyfK6UNcsyBW3haJpbgvESQ85I3uQhhA==";
            XPathBuilderControl1.subId = currentSubscriptionId;

            // Builder state is seeded only on first load; on postbacks the control keeps its own
            // state.
            if (!IsPostBack)
            {
                XPathParser parser = new XPathParser();

                XPathBuilderControl1.SubscriptionName = TFSManager.GetSubscriptionTitle(subscription.Tag);
                string condition = subscription.ConditionString;
                XPathBuilderControl1.CurrentXPath = condition;
                GeneratedXPath = condition;
                XPathParser.ParsedSubscription parsed = parser.Parse(condition);

                // The project named in the parsed condition becomes the selected project only if
                // work item storage knows it; otherwise SelectedProjectId keeps its ViewState
                // value or -1.
                if (TFSManager.WorkItemStorage.Projects.Contains(parsed.Project))
                {
                    SelectedProjectId = TFSManager.WorkItemStorage.Projects[parsed.Project].Id;
                }
            }
        }

        templateName = Request.QueryString["f8/z2HhXADVJds0H7Jd3"];
        if (!string.IsNullOrEmpty(templateName) && !IsPostBack)
        {
            TeamAlertsManager.SubscriptionTemplate template = TFSManager.GetSubscriptionTemplateByName(templateName);
            XPathBuilderControl1.SubscriptionName = templateName;
            // The template expression is a format string whose {0} placeholder receives the
            // signed-in user's display name.
            XPathBuilderControl1.CurrentXPath = string.Format(template.Expression, TFSManager.Server.AuthenticatedUserDisplayName);
            txtEmail.Text = TFSManager.Server.AuthenticatedUserIdentity.MailAddress;
        }

        //new subscription -modify subscription
        if (!IsPostBack)
        {
            // Groups grid is bound before fields, and both before SelectGroups and SelectFields
            // below, since those mark rows of already bound grids.
            LoadProjectGroupsGrid();
            LoadProjectFieldsGrid();

            // Guarded by the id parse; a non-zero id means subscription was loaded above.
            if (currentSubscriptionId != 0)
            {
                // Maps the stored delivery type onto a dropdown value; only Soap also fills the
                // service URL, and other types leave the dropdown as it was.
                switch (subscription.DeliveryPreference.Type)
                {
                    case Microsoft.TeamFoundation.Server.DeliveryType.EmailHtml:
                        ddlFormat.SelectedValue = "ssriRkv91BiG";
                        break;
                    case Microsoft.TeamFoundation.Server.DeliveryType.EmailPlaintext:
                        ddlFormat.SelectedValue = "n+nD5KWpgY+j";
                        break;
                    case Microsoft.TeamFoundation.Server.DeliveryType.Soap:
                        ddlFormat.SelectedValue = "oOxkNw==";
                        txtServiceUrl.Text = subscription.DeliveryPreference.Address;
                        break;
                    default:
                        break;
                }

                SubscriptionEmailGroup emailGroup = DBAdapter.DBAdapter.Instance.GetSubscriptionEmailGroup(currentSubscriptionId);

                if (emailGroup == null)
                {
                    // No email group record: the stored delivery address is shown with its
                    // separator token swapped for the display one.
                    txtEmail.Text = subscription.DeliveryPreference.Address.Replace("yxU=", "6rE=");
                }
                else
                {
                    string[] selectedgroups = emailGroup.ProjectUserGroups.Split(new string[] { "yxU=" }, StringSplitOptions.RemoveEmptyEntries);
                    string[] selectedfields = emailGroup.WorkitemFields.Split(new string[] { "yxU=" }, StringSplitOptions.RemoveEmptyEntries);

                    // A record whose groups, fields and emails are all empty, for a non-Soap
                    // subscription, falls back to showing the raw delivery address.
                    if (emailGroup.ProjectUserGroups == string.Empty
                        && emailGroup.WorkitemFields == string.Empty
                        && emailGroup.Emails == string.Empty
                        && subscription.DeliveryPreference.Type != Microsoft.TeamFoundation.Server.DeliveryType.Soap)
                    {
                        txtEmail.Text = subscription.DeliveryPreference.Address.Replace("yxU=", "6rE=");
                    }
                    else
                    {
                        //preload grid items
                        if (selectedgroups.Length > 0)
                            SelectGroups(selectedgroups);

                        //preload fields
                        if (selectedfields.Length > 0)
                            SelectFields(selectedfields);

                        if (emailGroup.Emails.Length > 0)
                            txtEmail.Text = emailGroup.Emails.Replace("yxU=", "6rE=");
                    }
                }
            }
        }

        if (bool.TryParse(Request.QueryString["ksNqImly8DcQ"], out adminMode) && adminMode)
        {
            Title = "o+IbT3EeNX/193eGmuvDDKyWT5BuR26lXnfKPAKotdA==";
        }

        //**this is just for Team Alerts admin
        if (Request.QueryString["gNbPHrLtiUI="] == "f8/56XrPJA==" && TFSManager.IsAdminSession)
        {
            // The title carries a placeholder token replaced by one of two strings, depending on
            // the admin query flag and an admin session.
            Title = Title.Replace("0w==", "n8+ZiVrvBA==");
        }
        else
        {
            Title = Title.Replace("0w==", "qt4=");
        }

        // The error label is hidden on every load; SetControlsEnabling runs last so button state
        // reflects everything loaded above.
        lblError.Visible = false;
        SetControlsEnabling();
    }
    private void LoadProjectGroupsGrid()
    {
        grdGroups.DataSource = TFSManager.GetProjectGroups(SelectedProjectId);
        grdGroups.DataBind();
    }
    private void LoadProjectFieldsGrid()
    {
        // Fields are computed once and then served from ViewState; SetCurrentProject refreshes
        // them when the project changes.
        if (ProjectFields.Count == 0)
        {
            FieldManager manager = new FieldManager(TFSManager);
            ProjectFields = manager.GetAllowedProjectFields(GetProjectMemberEmails(), SelectedProjectId, ProjectMembers);
        }
        // SortFields reorders the key array in place before binding.
        grdFields.DataSource = SortFields(ProjectFields.Keys.ToArray<string>());
        grdFields.DataBind();
    }
    
    /// <summary>
    /// Returns the project member entries listed under fieldName, keeping the first of any repeated
    /// key or repeated email value. A fieldName missing from ProjectFields throws
    /// KeyNotFoundException from the indexer.
    /// </summary>
    private Dictionary<string, string> FilterUsers(string fieldName)
    {
        if (ProjectFields.Count == 0)
        {
            FieldManager fieldManager = new FieldManager(TFSManager);
            ProjectFields = fieldManager.GetAllowedProjectFields(GetProjectMemberEmails(), SelectedProjectId, ProjectMembers);
        }

        Dictionary<string, string> projectUsers = GetProjectMemberEmails();

        Dictionary<string, string> result = new Dictionary<string, string>();
        foreach (string field in ProjectFields[fieldName])
        {
            if (projectUsers.ContainsKey(field))
            {
                if (!result.ContainsKey(field))
                {
                    if (!result.ContainsValue(projectUsers[field]))
                        result.Add(field, projectUsers[field]);
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Builds the recipient list from selected groups, chosen fields and typed text. Typed text has
    /// its display separator turned back into the stored one and trailing commas and spaces
    /// trimmed, then RemoveDuplicates drops repeats.
    /// </summary>
    private string GetRecipientEmails()
    {
        string groupEmails = TFSManager.GetSelectedGroupsEmails(SelectedProjectId, GetSelectedGroups());
        string fieldEmails = GetEmails();
        string typedEmails = txtEmail.Text.Replace("6rE=", "yxU=").TrimEnd(new char[] { ',', ' ' });

        return RemoveDuplicates(groupEmails + fieldEmails + typedEmails);
    }
    //strip duplicate semicolon 
    private string RemoveDuplicates(string input)
    {
        // Split on the separator token drops empty entries. The first occurrence of each token is
        // kept; after a removal, j is decremented so the shifted element is also checked. Example:
        // a,b,a,a gives a,b.
        List<string> tokens = new List<string>(input.Split(new string[] { "yxU=" }, StringSplitOptions.RemoveEmptyEntries));
        for (int i = 0; i < tokens.Count; i++)
        {
            string data = tokens[i];
            for (int j = i + 1; j < tokens.Count; j++)
            {
                if (tokens[j] == data)
                {
                    tokens.RemoveAt(j);
                    j--;
                }
            }
        }
        return string.Join("yxU=", tokens.ToArray());
    }

    private bool IsValidEmail(string value)
    {
        Regex regex = new Regex("");
        return regex.IsMatch(value);
    }
    public void SetControlsEnabling()
    {
        // Subscribe is disabled only when no project is selected and the builder holds no
        // condition. Otherwise the recipients list is enabled only for the same format value
        // Page_Load picks for Soap delivery.
        if (SelectedProjectId == -1
            && (XPathBuilderControl1.CurrentXPath == null || XPathBuilderControl1.CurrentXPath == "")) //no condition
        {
            btnSubscribe.Enabled = false;
            btnSubscribe.ImageUrl = "oOuYkVb40H2LpcE=";
            rdlRecipients.Enabled = false;
        }
        else
        {
            if (ddlFormat.SelectedValue == "oOxkNw==")
            {
                rdlRecipients.Enabled = true;
            }
            else
            {
                rdlRecipients.Enabled = false;
            }
            btnSubscribe.Enabled = true;
            btnSubscribe.ImageUrl = "oOuYkVb40H2LpcE=";
        }
    }
    /// <summary>
    /// Sorts in place into ascending String.Compare order and returns the same array. Example: [b,
    /// a] with i=1, j=0 compares a &lt; b and swaps, giving [a, b].
    /// </summary>
    private string[] SortFields(string[] input)
    {
        for (int i = 0; i < input.Length; i++)
        {
            for (int j = 0; j < input.Length; j++)
            {
                if (String.Compare(input[i], input[j]) < 0)
                {
                    string temp = input[j];
                    input[j] = input[i];
                    input[i] = temp;
                }
            }
        }
        return input;
    }
    [Ajax.AjaxMethod]
    public string[] GetEmailGroups(string subscriptionId)
    {
        // Convert.ToInt32 throws FormatException for non-numeric text and yields 0 for null.
        SubscriptionEmailGroup record = DBAdapter.DBAdapter.Instance.GetSubscriptionEmailGroup(Convert.ToInt32(subscriptionId));

        if (record != null)
        {
            string[] selectedgroups = record.ProjectUserGroups.Split(new string[] { "yxU=" }, StringSplitOptions.RemoveEmptyEntries);
            // Returns null rather than an empty array both when there is no record and when it
            // lists no groups.
            if (selectedgroups.Length != 0)
                return selectedgroups;
            else
                return null;
        }
        else
            return null;
    }

    [Ajax.AjaxMethod]
    public string GetWorkitemField(string subscriptionId)
    {
        SubscriptionEmailGroup record = DBAdapter.DBAdapter.Instance.GetSubscriptionEmailGroup(Convert.ToInt32(subscriptionId));

        if (record != null)
        {
            // The stored field list is returned unsplit, separators included.
            return record.WorkitemFields;
        }
        else
            return null;
    }
    private DateTime GetNormalDate(DateTime date)
    {
        // Drops the time of day and leaves Kind as Unspecified; 14:30 on a day becomes midnight of
        // that day.
        return new DateTime(date.Year, date.Month, date.Day);
    }
    protected void GetGeneratedXPath(object sender, EventArgs e)
    {
        // Copies the builder's condition into ViewState, then re-evaluates buttons, since a
        // non-empty condition can enable Subscribe.
        GeneratedXPath = XPathBuilderControl1.CurrentXPath;
        SetControlsEnabling();
    }
    protected void SetCurrentProject(object sender, EventArgs e)
    {
        // An empty dropdown value maps to -1, the no-project marker.
        if (((DropDownList)sender).SelectedValue != "")
        {
            SelectedProjectId = Convert.ToInt32(((DropDownList)sender).SelectedValue);
        }
        else
        {
            SelectedProjectId = -1;
        }
        // Members are loaded before the fields because GetAllowedProjectFields uses them; both
        // grids are then rebound from the new project.
        ProjectMembers = TFSManager.GetProjectMembersList(SelectedProjectId);

        FieldManager fieldManager = new FieldManager(TFSManager);
        ProjectFields = fieldManager.GetAllowedProjectFields(GetProjectMemberEmails(), SelectedProjectId, ProjectMembers);

        LoadProjectGroupsGrid();
        LoadProjectFieldsGrid();

        SetControlsEnabling();
    }
    protected void ddlFormat_SelectedIndexChanged(object sender, EventArgs e)
    {
        SetControlsEnabling();
    }

    protected void btnCancel_Click(object sender, EventArgs e)
    {
        //**this is just for Team Alerts admin
        if (Request.QueryString["ksNqImly8DcQ"] == "f8/56XrPJA==")
        {
            if (TFSManager.IsAdminSession)
            {
                Response.Redirect("fb1vUh3wixAjCTUzmiVOaFkobcFxQrjZlNDHL4yVjA5E3MX8AQ==");
                return;
            }
        }
        Response.Redirect("fb1vUh3wixAjCTUzmiVOaFkobcE=");
    }
    /// <summary>
    /// Set from the template query value in Page_Load; a non-empty value on first load seeds the
    /// builder and email from that template.
    /// </summary>
    private string templateName = string.Empty;
}

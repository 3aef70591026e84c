/*
 * Code-behind for a page that lists the signed-in user's event subscriptions in one grid and, for
 * members of the administrative application group, project subscriptions in a second grid. Every
 * service call goes through the TeamAlertsManager kept in session, which supplies the server
 * connection, the event service and group security. Toolbar handlers read the selected
 * subscription IDs from a grid with GetSelectedSubscriptions. They then either redirect to an
 * editor page with the first ID in the query string, or unsubscribe every selected ID and reload
 * both grids.
 */
using System;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Server;
using System.Web.UI.WebControls;
using WorkitemEventSubscriptionTool;
using Microsoft.TeamFoundation.Client;
using TeamAlerts.Strings;

public partial class Subscriptions : System.Web.UI.Page
{
    #region Variables
    private TemplateEditor templateEditor;
    #endregion

    #region Properties
    /// <summary>
    /// These properties expose the rendered client IDs of controls, so markup or script can find
    /// them after ASP.NET has prefixed their names.
    /// </summary>
    public string DeletionConfirmedID { get { return deletionConfirmed.ClientID; } }
    public string BtnEditID { get { return btnEdit.ClientID; } }
    public string BtnEditUpperID { get { return btnEditUpper.ClientID; } }
    public string BtnCopyID { get { return btnCopy.ClientID; } }
    public string BtnCopyUpperID { get { return btnCopyUpper.ClientID; } }
    public string BtnDeleteID { get { return btnDelete.ClientID; } }
    public string BtnDeleteUpperID { get { return btnDeleteUpper.ClientID; } } 

    //project subscription properties
    public string BtnCopyProjectID { get { return btnCopyProject.ClientID; } }
    public string BtnCopyProjectUpperID { get { return btnCopyProjectUpper.ClientID; } }
    public string BtnEditProjectID { get { return btnEditProject.ClientID; } }
    public string BtnEditProjectUpperID { get { return btnEditProjectUpper.ClientID; } }
    public string BtnDeleteProjectID { get { return btnDeleteProject.ClientID; } }
    public string BtnDeleteProjectUpperID { get { return btnDeleteProjectUpper.ClientID; } }

    public string DivProjectSubscriptionsID { get { return divProjectSubscriptions.ClientID; } }

    protected TeamAlertsManager TFSManager
    {
        // The session key is decoded on each access, and the getter and setter use the same
        // literal so they address the same slot; if nothing is stored there, the cast yields null.
        get { return (TeamAlertsManager)Session[string_constants.DecryptUtf8("oOuY+oXH")]; }
        set { Session[string_constants.DecryptUtf8("oOuY+oXH")] = value; }
    }

    private int SessionCount { 
        // Unboxes an application-wide value stored under SessionCountObject, so the value must
        // have been stored as an int.
        get { return (int)Application.Get(SessionCountObject); } 
    }

    public string clientSideIsPostBackID { get { return clientSideIsPostBack.ClientID; } }
    #endregion

    private void FilterColumns()
    {

        // With no server connection, every column is removed, so the grid renders no data columns.
        if (TFSManager.Server == null)
            grdMySubscriptions.Columns.Clear();
    }

    private void LoadSubscriptions()
    {
        // Connects first because all later calls here depend on Server, EventService and
        // GroupSecurity being set on the session manager.
        TFSManager.ConnectServer();
        // Without an event service the method stops, leaving both grids exactly as they were last
        // bound.
        if (TFSManager.EventService == null) return;
        // The name is built as Domain, a decoded separator and AccountName, the same form
        // IsTFSAdministratorGroupUser builds for comparison, so the two must stay in step.
        string userName = TFSManager.Server.AuthenticatedUserIdentity.Domain + string_constants.DecryptUtf8("mw==") + TFSManager.Server.AuthenticatedUserIdentity.AccountName;
        Subscription[] userSubscriptions = TFSManager.EventService.EventSubscriptions(userName);

        if (userSubscriptions.Length == 0)
        {
            // On an empty list the row buttons are hidden while the upper buttons stay visible but
            // disabled, and binding null clears any earlier rows.
            HideBtnInUserSubscriptions();
            DisableUpperBtnInUserSubscriptions();
            grdMySubscriptions.DataSource = null;
            grdMySubscriptions.DataBind();
        }
        else
        {
            grdMySubscriptions.DataSource = StripSubscriptions(userSubscriptions);
            grdMySubscriptions.DataBind();
        }

        // Project subscriptions are loaded only for administrators; everyone else has that whole
        // section hidden.
        bool isAdministrator = IsTFSAdministratorGroupUser(userName);
        
        if (isAdministrator)
        {
            // The admin flag is stored on the session manager, so it lasts beyond this request.
            TFSManager.IsAdminSession = true;
            // Project subscriptions are fetched under an account name made of the user's domain
            // and a decoded suffix, not under the user's own name.
            Subscription[] projectSubscriptions = TFSManager.EventService.EventSubscriptions(TFSManager.Server.AuthenticatedUserIdentity.Domain + string_constants.DecryptUtf8("m+EGCmvDeISKAV8="));
            if (projectSubscriptions.Length == 0)
            {
                HideBtnInProjectSubscriptions();
                DisableUpperBtnInProjectSubscriptions();
                grdProjectSubscriptions.DataSource = null;
                grdProjectSubscriptions.DataBind();
            }
            else
            {
                grdProjectSubscriptions.DataSource = StripSubscriptions(projectSubscriptions);
                grdProjectSubscriptions.DataBind();
            }
        }
        else
        {
            // Hides the container, the grid and the upper and row buttons, so nothing of the
            // project section renders.
            HideProjectSubscriptions();
        }
    }

    private bool IsTFSAdministratorGroupUser(string authentication)
    {
        // Reads the administrative application group, then resolves each member SID with expanded
        // membership and stops at the first match; the cost is one identity lookup per member
        // checked.
        foreach (string member in TFSManager.GroupSecurity.ReadIdentityFromSource(SearchFactor.AdministrativeApplicationGroup, "").Members)
        {
            Identity identity = TFSManager.GroupSecurity.ReadIdentity(SearchFactor.Sid, member, QueryMembership.Expanded);
            // The comparison uses exact, case-sensitive string equality on the composed name.
            if (authentication == identity.Domain + string_constants.DecryptUtf8("mw==") + identity.AccountName)
            return true;
        }
        return false;
    }

    /// <summary>
    /// Hides all of the buttons and grids for project subscriptions
    /// </summary>
    private void HideProjectSubscriptions()
    {
        divProjectSubscriptions.Visible = false;
        grdProjectSubscriptions.Visible = false;
        AddProjectSubscriptionControlUpper.Visible = false;
        btnCopyProjectUpper.Visible = false;
        btnEditProjectUpper.Visible = false;
        btnDeleteProjectUpper.Visible = false;

        HideBtnInProjectSubscriptions();
    }

    /// <summary>
    /// Make buttons for project subscriptions invisible
    /// </summary>
    private void HideBtnInProjectSubscriptions()
    {
        AddProjectSubscriptionControl.Visible = false;
        btnEditProject.Visible = false;
        btnCopyProject.Visible = false;
        btnDeleteProject.Visible = false;
    }

    /// <summary>
    /// Disable upper buttons for project subscriptions
    /// </summary>
    private void DisableUpperBtnInProjectSubscriptions()
    {
        btnEditProjectUpper.Enabled = false;
        btnCopyProjectUpper.Enabled = false;
        btnDeleteProjectUpper.Enabled = false;
    }

    /// <summary>
    /// Hide all button for user subscriptions
    /// </summary>
    private void HideBtnInUserSubscriptions()
    {
        AddSubscriptionControl.Visible = false;
        btnEdit.Visible = false;
        btnCopy.Visible = false;
        btnDelete.Visible = false;
    }

    /// <summary>
    /// Disable buttons for user subscriptions
    /// </summary>
    private void DisableUpperBtnInUserSubscriptions()
    {
        btnEditUpper.Enabled = false;
        btnCopyUpper.Enabled = false;
        btnDeleteUpper.Enabled = false;
    }

    //Handles deletion of subscription
    protected void btnDelete_Click(object sender, EventArgs e)
    {
        int[] selectedSubscriptions = null;
        //Determin which GridView to use 

        if (((ImageButton)sender).ID == string_constants.DecryptUtf8("kdWAJUOFQip3"))
        {
            // The sender's ID picks the grid: the two decoded literal IDs select the user grid,
            // and the project delete buttons select the project grid.
            selectedSubscriptions = GetSelectedSubscriptions(grdMySubscriptions);
        }
        else if (((ImageButton)sender).ID == string_constants.DecryptUtf8("kdWAJUOFQip3ct3v1Uk="))
        {
             selectedSubscriptions = GetSelectedSubscriptions(grdMySubscriptions);
        }
        else if (((ImageButton)sender).ID == btnDeleteProject.ID)
        {
             selectedSubscriptions = GetSelectedSubscriptions(grdProjectSubscriptions);
        }
        else if (((ImageButton)sender).ID == btnDeleteProjectUpper.ID)
        {
             selectedSubscriptions = GetSelectedSubscriptions(grdProjectSubscriptions);
        }

        //return if no subscription are selected
        if (selectedSubscriptions.Length == 0)
        {
            // With nothing selected, an error label is shown and the method returns before the
            // confirmation flag is read.
            lblError.Text = State.Init();
            lblError.Visible = true;
            return;
        }


        //If user want to delete then delete
        if (Convert.ToBoolean(deletionConfirmed.Value))
        {
            // Deletion runs only if the hidden field deletionConfirmed converts to true;
            // Convert.ToBoolean gives false for null and throws on text that is not a boolean.
            foreach (int id in selectedSubscriptions)
            {
                // For each ID the event subscription is removed first, and then its email-group
                // record is removed from the database.
                TFSManager.EventService.UnsubscribeEvent(id);
                DBAdapter.DBAdapter.Instance.RemoveSubscriptionEmailGroup(id);
            }
            // Reloading rebinds both grids, so the deleted rows disappear and the button states
            // are recomputed.
            LoadSubscriptions();
        }

        //Return focus to delete button
        ((ImageButton)sender).Focus();
    }

    protected void btnCopy_Click(object sender, EventArgs e)
    {
        // Only the first selected ID is used; it is appended to a decoded redirect target.
        int[] selectedSubscriptions = GetSelectedSubscriptions(grdMySubscriptions); 
        if (selectedSubscriptions.Length > 0)
        {
            Response.Redirect(string_constants.DecryptUtf8("fb1fWYLdyEfIICXkT3xXlQFfJpndC5RdeWnagLGsVS61") + selectedSubscriptions[0]);
        }
    }

    protected void btnEdit_Click(object sender, EventArgs e)
    {
        // GetSelectedSubscriptions runs twice here, once to test for a selection and once to take
        // its first element.
        if (GetSelectedSubscriptions(grdMySubscriptions).Length > 0)
        {
            int selectedSubscription = GetSelectedSubscriptions(grdMySubscriptions)[0];
            Response.Redirect("~/CreateCustomSubscription.aspx?subcriptionID=" + selectedSubscription.ToString());
        }
    }

    //Project Subscriptions buttons
    protected void btnCopyProject_Click(object sender, EventArgs e)
    {
        // Copying a project subscription passes the first selected ID as the copy parameter.
        int[] selectedSubscriptions = GetSelectedSubscriptions(grdProjectSubscriptions);     
        if (selectedSubscriptions.Length > 0)
        {
            Response.Redirect("~/CreateProjectSubscription.aspx?copy=" + selectedSubscriptions[0]);
        }
    }

    protected void btnEditProject_Click(object sender, EventArgs e)
    {
        // Editing passes the first selected project subscription ID in the query string under the
        // key spelled as it stands.
        if (GetSelectedSubscriptions(grdProjectSubscriptions).Length > 0)
        {
            int selectedSubscription = GetSelectedSubscriptions(grdProjectSubscriptions)[0];
            Response.Redirect("~/CreateProjectSubscription.aspx?subcriptionID=" + selectedSubscription.ToString());
        }
    }

    //Dynamic subscription buttons
    protected void AddProjectCustomSubscription(object sender, EventArgs e)
    {
        // Differs from the preset handler only by adding the too=custom parameter to the same
        // target page.
        Response.Redirect("~/CreateProjectSubscription.aspx?too=custom");
    }

    protected void AddProjectPresetSubscription(object sender, EventArgs e)
    {
        // Redirects with no query parameters, so the page opens without an existing subscription.
        Response.Redirect("~/CreateProjectSubscription.aspx");
    }

    protected void AddCustomSubscription(object sender, EventArgs e)
    {
        // Opens the custom subscription page with no ID, unlike the edit handler, which passes
        // one.
        Response.Redirect("~/CreateCustomSubscription.aspx");
    }

    protected void AddPresetSubscription(object sender, EventArgs e)
    {
        // Preset user alerts are created on a separate page from custom subscriptions.
        Response.Redirect("~/CreateEmailAlert.aspx");
    }
}

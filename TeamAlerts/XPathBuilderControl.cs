using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using StringProtection;
using WorkitemEventSubscriptionTool;

/// <summary>
/// Builds a subscription's condition: its name, its project, and a further condition on the event's fields.
/// </summary>
public class XPathBuilderControl : UserControl
{
    public delegate void ButtonClickDelegate(object sender, EventArgs e);

    /// <summary>
    /// Raised when the condition is built, with the control as sender
    /// </summary>
    public event ButtonClickDelegate BuildingCompleted;

    /// <summary>
    /// Raised when another project is chosen, with the project list as sender
    /// </summary>
    public event ButtonClickDelegate SelectedProjectChanged;

    protected TextBox txtName;
    protected DropDownList ddlProject;
    protected TextBox txtCondition;
    protected Button btnBuild;

    public int subId;

    public string SubscriptionName
    {
        get { return txtName.Text; }
        set { txtName.Text = value; }
    }

    public string CurrentXPath
    {
        get { return (string)ViewState["CurrentXPath"]; }
        set { ViewState["CurrentXPath"] = value; }
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (!IsPostBack)
        {
            ddlProject.Items.Add(new ListItem("", ""));
            foreach (Project project in ((TeamAlertsManager)Session[StringDecoder.DecodeUtf8("oOuY+oXH")]).WorkItemStorage.Projects)
                ddlProject.Items.Add(new ListItem(project.Name, project.Id.ToString()));
        }
    }

    protected void ddlProject_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (SelectedProjectChanged != null)
            SelectedProjectChanged(ddlProject, e);
    }

    protected void btnBuild_Click(object sender, EventArgs e)
    {
        CurrentXPath = "\"PortfolioProject\" = '" + ddlProject.SelectedItem.Text + "'" + (txtCondition.Text.Trim().Length == 0 ? "" : " AND (" + txtCondition.Text + ")");
        if (BuildingCompleted != null)
            BuildingCompleted(this, e);
    }
}

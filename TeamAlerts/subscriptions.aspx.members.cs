using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Microsoft.TeamFoundation.Server;

public partial class Subscriptions
{
    /// <summary>
    /// Application key of the session count
    /// </summary>
    private const string SessionCountObject = "SessionCount";

    protected void Page_Load(object sender, EventArgs e)
    {
        clientSideIsPostBack.Value = IsPostBack.ToString();
        lblError.Visible = false;
        if (!IsPostBack)
        {
            LoadSubscriptions();
            FilterColumns();
        }
    }

    /// <summary>
    /// Keeps the work item subscriptions, the ones this site makes
    /// </summary>
    private Subscription[] StripSubscriptions(Subscription[] subscriptions)
    {
        return Array.FindAll(subscriptions, delegate(Subscription s) { return s.EventType == "WorkItemChangedEvent"; });
    }

    /// <summary>
    /// IDs of the subscriptions whose rows are checked
    /// </summary>
    private int[] GetSelectedSubscriptions(GridView grid)
    {
        List<int> selected = new List<int>();
        foreach (GridViewRow row in grid.Rows)
        {
            CheckBox check = (CheckBox)row.FindControl("chkSelect");
            if (check != null && check.Checked)
                selected.Add((int)grid.DataKeys[row.RowIndex].Value);
        }
        return selected.ToArray();
    }
}

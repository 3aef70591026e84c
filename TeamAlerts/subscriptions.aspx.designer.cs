/// <summary>
/// The controls of Subscriptions.aspx that the code uses.
/// </summary>
public partial class Subscriptions
{
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden deletionConfirmed;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden clientSideIsPostBack;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Panel AddSubscriptionControl;
    protected global::System.Web.UI.WebControls.ImageButton btnEditUpper;
    protected global::System.Web.UI.WebControls.ImageButton btnCopyUpper;
    protected global::System.Web.UI.WebControls.ImageButton btnDeleteUpper;
    protected global::System.Web.UI.WebControls.GridView grdMySubscriptions;
    protected global::System.Web.UI.WebControls.ImageButton btnEdit;
    protected global::System.Web.UI.WebControls.ImageButton btnCopy;
    protected global::System.Web.UI.WebControls.ImageButton btnDelete;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divProjectSubscriptions;
    protected global::System.Web.UI.WebControls.Panel AddProjectSubscriptionControlUpper;
    protected global::System.Web.UI.WebControls.ImageButton btnEditProjectUpper;
    protected global::System.Web.UI.WebControls.ImageButton btnCopyProjectUpper;
    protected global::System.Web.UI.WebControls.ImageButton btnDeleteProjectUpper;
    protected global::System.Web.UI.WebControls.GridView grdProjectSubscriptions;
    protected global::System.Web.UI.WebControls.Panel AddProjectSubscriptionControl;
    protected global::System.Web.UI.WebControls.ImageButton btnEditProject;
    protected global::System.Web.UI.WebControls.ImageButton btnCopyProject;
    protected global::System.Web.UI.WebControls.ImageButton btnDeleteProject;
}

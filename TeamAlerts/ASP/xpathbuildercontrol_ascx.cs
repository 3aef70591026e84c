/*
 * Creates the XPath builder's child controls in code: a name box, a project list that posts back
 * on change, a condition box and a Build button, laid out in one row with text labels. The
 * handlers it wires are the base class's, which fills the project list on first load and turns a
 * Build click into CurrentXPath.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ASP
{
    /// <summary>
    /// The XPath builder user control, built in code as the compiled pages are.
    /// </summary>
    public class xpathbuildercontrol_ascx : global::XPathBuilderControl
    {
        protected override void FrameworkInitialize()
        {
            base.FrameworkInitialize();
            // The fields must be set here because FrameworkInitialize runs before OnLoad, where
            // the base class fills ddlProject, and SubscriptionName reads txtName.
            txtName = new TextBox();
            txtName.ID = "txtName";
            ddlProject = new DropDownList();
            ddlProject.ID = "ddlProject";
            // The automatic postback lets ddlProject_SelectedIndexChanged raise
            // SelectedProjectChanged as soon as a project is picked.
            ddlProject.AutoPostBack = true;
            ddlProject.SelectedIndexChanged += ddlProject_SelectedIndexChanged;
            txtCondition = new TextBox();
            txtCondition.ID = "txtCondition";
            btnBuild = new Button();
            btnBuild.ID = "btnBuild";
            btnBuild.Text = "Build";
            btnBuild.Click += btnBuild_Click;
            Controls.Add(new LiteralControl("Name: "));
            Controls.Add(txtName);
            Controls.Add(new LiteralControl(" Project: "));
            Controls.Add(ddlProject);
            Controls.Add(new LiteralControl(" Further condition: "));
            Controls.Add(txtCondition);
            Controls.Add(btnBuild);
        }
    }
}

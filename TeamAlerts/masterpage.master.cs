/*
 * Provides the shared layout for the site's pages. On each load it shows the signed-in account and
 * server name, and stores in a hidden field whether that user is in the server's administrative
 * group. It also sets the trial and license notices. The TeamAlertsManager lives in session state,
 * and Page_Load reads its Server without a null check, so it must be stored before a page under
 * this master loads. The content placeholder is hidden once the trial check fails.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WorkitemEventSubscriptionTool;
using TeamAlertsLicenseProvider;
using System.ComponentModel;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using StringProtection;

[LicenseProvider(typeof(TeamAlertsLicFileProvider))]
public class MasterPage : System.Web.UI.MasterPage
{
    protected ContentPlaceHolder head;
    protected ImageButton btnHome;
    protected Label userInfolbl;
    protected Label lblNestedPageTitle;
    protected ContentPlaceHolder ContentPlaceHolder1;
    protected HtmlInputHidden clientSideIsTFSAdmin;
    protected HtmlInputHidden showTab;
    protected HtmlInputHidden currentTab;
    protected Label Label1;
    protected Label LabelExpirationDay;
    protected Label Label2;
    protected HyperLink HpLRegistration;
    protected HtmlForm form1;

    public string clientIsPostbackID;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)this.Context.Profile;
        }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)this.Context.ApplicationInstance;
        }
    }

    #region properties
    /// <summary>
    /// These properties expose the rendered client IDs of the hidden fields so markup and script
    /// can find them.
    /// </summary>
    protected string CurrentTabID
    {
        get { return currentTab.ClientID; }
    }

    protected string clientSideIsTFSAdminID
    {
        get { return clientSideIsTFSAdmin.ClientID; }
    }

    protected string ShowTabID
    {
        get { return showTab.ClientID; }
    }

    protected TeamAlertsManager TFSManager
    {
        get
        {
            // The session key is decoded on every access. The getter returns null when nothing is
            // stored under it.
            if (Session[StringDecoder.DecodeUtf8("oOuY+oXH")] != null)
            {
                return (TeamAlertsManager)Session[StringDecoder.DecodeUtf8("oOuY+oXH")];
            }
            else return null;
        }
        set
        {
            Session[StringDecoder.DecodeUtf8("oOuY+oXH")] = value;
        }
    }
    #endregion
    protected void Page_Load(object sender, System.EventArgs e)
    {
        FillTFSServerLabel();
        Identity user = TFSManager.Server.AuthenticatedUserIdentity;
        // The flag reaches the client as the text True or False. It comes from comparing domain
        // and account name, joined by the same decoded separator used in
        // IsTFSAdministratorGroupUser.
        clientSideIsTFSAdmin.Value = IsTFSAdministratorGroupUser(user.Domain + StringDecoder.DecodeUtf8("mw==") + user.AccountName).ToString();
        // The trial is checked on every request: its end date, or its end, shows, and the page's content stops with it.
        bool trialValid = new TeamAlertsSecurityProvider.SecurityProvider().CheckOnRequestLicenseIsValid();
        bool licensed = LicenseManager.IsValid(typeof(TeamAlertsSecurityProvider.SecurityProvider));
        // The displayed expiry is 30 days after the creation date of the record returned by
        // GetSubs0.
        LabelExpirationDay.Text = DBAdapter.DBAdapter.Instance.GetSubs0().DateCreated.AddDays(30).ToShortDateString();
        // The trial notice shows only while the trial holds and no license is valid. Label2
        // appears once the trial fails, and the registration link stays visible until a license is
        // valid.
        Label1.Visible = LabelExpirationDay.Visible = trialValid && !licensed;
        Label2.Visible = !trialValid;
        HpLRegistration.Visible = !licensed;
        ContentPlaceHolder1.Visible = trialValid;
    }

    /// <summary>
    /// set server name and user identity
    /// </summary>
    private void FillTFSServerLabel()
    {
        //fill tfs server info
        if (TFSManager != null && TFSManager.Server != null)
        {
            userInfolbl.Text = TFSManager.Server.AuthenticatedUserIdentity.AccountName + StringDecoder.DecodeUtf8("z508") + TFSManager.Server.Name;
        }
    }

    /// <summary>
    /// Reads the administrative group, then reads each member by SID with expanded membership,
    /// making one server call per member. It returns true at the first member whose joined domain
    /// and account name equals the argument, and false when none match or the group is empty.
    /// </summary>
    private bool IsTFSAdministratorGroupUser(string authentication)
    {
        // get the admin group identity
        Identity adminGroup = TFSManager.GroupSecurity.ReadIdentityFromSource(SearchFactor.AdministrativeApplicationGroup, "");
        // enumerate all members in it
        foreach (string memberSid in adminGroup.Members)
        {
            Identity memberIdentity = TFSManager.GroupSecurity.ReadIdentity(SearchFactor.Sid, memberSid, QueryMembership.Expanded);
            // match the authentication
            if (authentication == string.Concat(memberIdentity.Domain, StringDecoder.DecodeUtf8("mw=="), memberIdentity.AccountName))
            {
                return true;
            }
        }
        return false;
    }
}

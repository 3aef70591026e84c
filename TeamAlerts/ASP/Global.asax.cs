using System;
using System.Configuration;
using System.Net;
using System.Web;
using Microsoft.TeamFoundation.Client;
using WorkitemEventSubscriptionTool;

namespace ASP
{
    /// <summary>
    /// The application: each new session gets its own TeamAlertsManager, connected to the TFS server that
    /// the TFSServerUrl setting names.
    /// </summary>
    public class global_asax : HttpApplication
    {
        protected void Session_Start(object sender, EventArgs e)
        {
            TeamAlertsManager manager = new TeamAlertsManager();
            manager.Server = new TeamFoundationServer(ConfigurationManager.AppSettings["TFSServerUrl"], CredentialCache.DefaultCredentials);
            manager.Server.Authenticate();
            manager.UserDomain = manager.Server.AuthenticatedUserIdentity.Domain;
            manager.ConnectServer();
            Session[StringProtection.StringDecoder.DecodeUtf8("oOuY+oXH")] = manager;
        }
    }
}

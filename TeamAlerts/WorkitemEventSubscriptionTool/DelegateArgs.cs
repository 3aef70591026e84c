namespace WorkitemEventSubscriptionTool
{
    using System;

    using Microsoft.TeamFoundation.Client;

    /// <summary>
    /// Tfs instance changed event
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="serverArgs">args that says that script have changed tfs server</param>
    public delegate void ServerChangedHandler(object sender, TFSInstanceChangedArgs serverArgs);

    /// <summary>
    /// Defines method to call after server change occured
    /// </summary>
    public class TFSInstanceChangedArgs : EventArgs
    {
        /// <summary>
        /// Server
        /// </summary>
        public readonly TeamFoundationServer Server;

        /// <summary>
        /// Initializes a new instance of the TFSInstanceChangedArgs class.
        /// </summary>
        /// <param name="tfsInstance">Tfs instance</param>
        public TFSInstanceChangedArgs(TeamFoundationServer tfsInstance)
        {
            this.Server = tfsInstance;
        }
    }
}

namespace TeamAlerts.Strings
{
    /// <summary>
    /// Messages of the page's states
    /// </summary>
    internal static class State
    {
        /// <summary>
        /// The message when nothing is selected
        /// </summary>
        public static string Init()
        {
            return "Select a subscription first.";
        }
    }
}

namespace WorkitemEventSubscriptionTool
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Reads a subscription's condition back into its parts
    /// </summary>
    public class XPathParser
    {
        /// <summary>
        /// Parses a condition such as "PortfolioProject" = 'Apollo' AND ...
        /// </summary>
        /// <param name="condition">Condition of a subscription</param>
        /// <returns>Its parts; the project is empty when the condition names none</returns>
        public ParsedSubscription Parse(string condition)
        {
            ParsedSubscription parsed = new ParsedSubscription();
            Match project = Regex.Match(condition ?? string.Empty, "\"PortfolioProject\"\\s*=\\s*'([^']*)'");
            parsed.Project = project.Groups[1].Value;
            return parsed;
        }

        /// <summary>
        /// Parts of a subscription's condition
        /// </summary>
        [Serializable]
        public class ParsedSubscription
        {
            /// <summary>
            /// Gets or sets the project's name
            /// </summary>
            public string Project { get; set; }
        }
    }
}

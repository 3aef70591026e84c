namespace ASP
{
    /// <summary>
    /// The subscriptions page as PageFactory creates it.
    /// </summary>
    public class subscriptions_aspx : global::Subscriptions
    {
    }
}

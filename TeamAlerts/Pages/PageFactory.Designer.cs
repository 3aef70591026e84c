namespace TeamAlerts.Pages {
    internal class PageFactory {
        
        private PageFactory() {
        }

        private static object CreatePage() {
            return new ASP.subscriptions_aspx();
        }
    }
}

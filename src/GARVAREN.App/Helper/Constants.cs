namespace GARVAREN.App
{
    /// <summary>
    /// Names of the actions that open the browser, as BrowserHelper logs them.
    /// </summary>
    public static class Constants
    {
        public const string Action_Buy = "buy";
        public const string Action_Chat = "chat";
        public const string Action_Renew = "renew";
    }
}

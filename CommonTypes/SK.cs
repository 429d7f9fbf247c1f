namespace CommonTypes
{
    /// <summary>
    /// Localized text lookup used by the parts. No text table exists for it, so each call
    /// answers the default text that its caller gives.
    /// </summary>
    public static class SK
    {
        public static string Text(string id, string defaultText)
        {
            return defaultText;
        }
    }
}

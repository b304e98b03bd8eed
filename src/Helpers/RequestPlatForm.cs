namespace Auth.API.Helpers
{
    /// <summary>
    /// Platform ids sent with a logger request.
    /// </summary>
    public enum RequestPlatForm
    {
        WEBSITE = 1
    }
}

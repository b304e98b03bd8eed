namespace Auth.API.Helpers
{
    /// <summary>
    /// HTTP status codes.
    /// </summary>
    public enum StatusCode
    {
        Status200 = 200,
        Status204 = 204,
        Status401 = 401,
        Status500 = 500
    }
}

namespace Auth.API.Helpers
{
    /// <summary>
    /// ApplicationConfig.ProjectVersion: Old before phase 2, New from it on.
    /// </summary>
    public enum ProjectVersion
    {
        Old = 1,
        New = 2
    }
}

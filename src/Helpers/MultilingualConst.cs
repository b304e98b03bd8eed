namespace Auth.API.Helpers
{
    /// <summary>
    /// Language ids that requests carry.
    /// </summary>
    public enum MultilingualConst
    {
        ENGLISH = 1,
        MYANMAR = 2,
        CHINESE = 3
    }
}

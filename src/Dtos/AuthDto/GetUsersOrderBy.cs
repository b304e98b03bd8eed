namespace Auth.API.Dtos.AuthDto
{
    /// <summary>
    /// Sort orders of GetUsersRequest.OrderBy.
    /// </summary>
    public enum GetUsersOrderBy
    {
        SurveyDateASC = 1,
        SurveyDateDSC = 2,
        UserNameASC = 3,
        UserNameDSC = 4
    }
}

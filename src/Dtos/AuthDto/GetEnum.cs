namespace Auth.API.Dtos.AuthDto
{
    /// <summary>
    /// Sort orders of GetUsersRequest.OrderBy.
    /// </summary>
    public enum GetEnum
    {
        SurveyDateASC = 1,
        SurveyDateDSC = 2,
        UserNameASC = 3,
        UserNameDSC = 4
    }
}

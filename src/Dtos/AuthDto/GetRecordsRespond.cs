/*
 * A user's survey records as Questions with the UserDetail they belong to.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class GetRecordsRespond
    {
        public List<Questions> SurveyRecords { get; set; }
        public UserDetail userDetail { get; set; }
    }
}

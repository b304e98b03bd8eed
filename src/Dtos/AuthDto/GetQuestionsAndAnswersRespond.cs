/*
 * Wraps the list of Questions returned to a client.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class GetQuestionsAndAnswersRespond
    {
        public List<Questions> Questions { get; set; }
    }
}

/*
 * One answer record used by AddRecordsRequest: a QuestionID, a list of AnswerID values and
 * AnswerDetail text.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class Items
    {
        public string AnswerDetail { get; set; }
        public List<int> AnswerID { get; set; }
        public int QuestionID { get; set; }
    }
}

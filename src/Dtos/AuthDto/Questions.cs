/*
 * Holds one question's id and text together with its list of answers.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class Questions
    {
        public List<Answers> Answers { get; set; }
        public string QuestionDetail { get; set; }
        public int QuestionID { get; set; }
    }
}

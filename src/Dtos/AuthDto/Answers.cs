/*
 * Pairs an answer's numeric AnswerID with its AnswerDetail text.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class Answers
    {
        public string AnswerDetail { get; set; }
        public int AnswerID { get; set; }
    }
}

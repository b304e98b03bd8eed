/*
 * Plain data holder linking a QuestionId to an AnswerId with AnswerDetail text.
 */
using System;

namespace Auth.API.Models
{
    public class UserSurveyAnswer
    {
        public int Id { get; set; }
        public string AnswerDetail { get; set; }
        public int AnswerId { get; set; }
        public int QuestionId { get; set; }
    }
}

/*
 * Plain data holder: one UserId's answer (AnswerId, AnswerDetail) to a QuestionId in an
 * ApplicationConfigId, with IsActive and creator fields but no update fields.
 */
using System;

namespace Auth.API.Models
{
    public class UserSurveyRecord
    {
        public int Id { get; set; }
        public string AnswerDetail { get; set; }
        public int AnswerId { get; set; }
        public int ApplicationConfigId { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsActive { get; set; }
        public int QuestionId { get; set; }
        public int UserId { get; set; }
    }
}

/*
 * Plain data holder: QuestionDetail text with IsActive for one ApplicationConfigId.
 */
using System;

namespace Auth.API.Models
{
    public class UserSurveyQuestion
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public bool IsActive { get; set; }
        public string QuestionDetail { get; set; }
    }
}

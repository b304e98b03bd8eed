/*
 * Describes a user with a survey date and a favorite flag.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class Users
    {
        public bool IsFavorite { get; set; }
        public DateTime? SurveyDate { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
    }
}

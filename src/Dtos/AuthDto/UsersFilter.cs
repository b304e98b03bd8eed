/*
 * Filters users by name, optional survey date and the favorite flag.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class UsersFilter
    {
        public bool IsFavorite { get; set; }
        public string Name { get; set; }
        public DateTime? SurveyDate { get; set; }
    }
}

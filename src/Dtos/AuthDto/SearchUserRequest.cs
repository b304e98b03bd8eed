/*
 * Holds user search filters plus paging (page, count) and an ids string.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class SearchUserRequest
    {
        /// <summary>
        /// JoinDate is non-nullable, so an absent value arrives as DateTime.MinValue and not as
        /// null.
        /// </summary>
        public DateTime JoinDate { get; set; }
        public string Name { get; set; }
        public string RegistrationNo { get; set; }
        public int appConfigId { get; set; }
        public int count { get; set; }
        public string ids { get; set; }
        public int occupationId { get; set; }
        public int page { get; set; }
    }
}

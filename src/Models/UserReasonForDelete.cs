/*
 * Plain data holder: a UserId's chosen ReasonForDeleteUser, held both as the object and as
 * ReasonForDeleteUserId, with free Description text; its timestamp is named CreatedDateTime.
 */
using System;

namespace Auth.API.Models
{
    public class UserReasonForDelete
    {
        public int Id { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public string Description { get; set; }
        public ReasonForDeleteUser ReasonForDeleteUser { get; set; }
        public int ReasonForDeleteUserId { get; set; }
        public int UserId { get; set; }
    }
}

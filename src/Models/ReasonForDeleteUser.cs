/*
 * Plain data holder: a Text with IsActive; UserReasonForDelete holds one.
 */
using System;

namespace Auth.API.Models
{
    public class ReasonForDeleteUser
    {
        public int Id { get; set; }
        public bool IsActive { get; set; }
        public string Text { get; set; }
    }
}

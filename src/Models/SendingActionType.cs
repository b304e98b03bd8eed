/*
 * Plain data holder: an ActionName with an IsActive flag and who created it and when.
 */
using System;

namespace Auth.API.Models
{
    public class SendingActionType
    {
        public int Id { get; set; }
        public string ActionName { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsActive { get; set; }
    }
}

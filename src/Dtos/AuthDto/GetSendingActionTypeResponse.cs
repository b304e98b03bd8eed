/*
 * A sending action type with its name, creator id and creation date.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetSendingActionTypeResponse
    {
        public int Id { get; set; }
        public string ActionName { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}

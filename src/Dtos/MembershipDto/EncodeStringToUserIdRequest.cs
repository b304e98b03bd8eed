/*
 * Request body with a single string field, EncodeString.
 */
using Auth.API.Dtos;
using System.ComponentModel.DataAnnotations;

namespace Auth.API.Dtos.MembershipDto
{
    public class EncodeStringToUserIdRequest
    {
        public string EncodeString { get; set; }
    }
}

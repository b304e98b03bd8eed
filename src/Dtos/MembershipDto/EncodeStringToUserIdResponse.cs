/*
 * Response body with a single integer field, UserId.
 */
namespace Auth.API.Dtos.MembershipDto
{
    public class EncodeStringToUserIdResponse
    {
        public int UserId { get; set; }
    }
}

/*
 * Request body identifying the user by UserId alone.
 */
namespace Auth.API.Dtos.MembershipDto
{
    public class GetMyOwnPointRequest
    {
        public int UserId { get; set; }
    }
}

/*
 * Response body holding a single count in UserCount.
 */
using Auth.API.Helpers;
using System.ComponentModel.DataAnnotations;

namespace Auth.API.Dtos {
    public class GetCustomerCountResponse
    {
        [Required]
        public int UserCount { get; set; }
    }
}

/*
 * Request body carrying only the application configuration id, which model validation marks as
 * required.
 */
using Auth.API.Const;
using Auth.API.Dtos.MembershipDto;
using Auth.API.Helpers;
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace Auth.API.Dtos
{
    public class ApplicationRequest
    {
        [Required]
        public int ApplicationConfigId { get; set; }
    }
}

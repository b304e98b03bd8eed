/*
 * Buyer query by application with a Choose option and optional start and end dates.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetBuyerDependOnDateRequest
    {
        public int AppConfigId { get; set; }
        public int Choose { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? StartDate { get; set; }
    }
}

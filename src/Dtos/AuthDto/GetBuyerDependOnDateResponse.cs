/*
 * Customer count for a date range with an int Percent and a PercentStatus string.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetBuyerDependOnDateResponse
    {
        public int CustomerCount { get; set; }
        public DateTime FromDate { get; set; }
        public int Percent { get; set; }
        public string PercentStatus { get; set; }
        public DateTime ToDate { get; set; }
    }
}

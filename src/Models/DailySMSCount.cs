/*
 * Plain data holder: a Count with its LatestDateTime for one ApplicationConfigId.
 */
using System;

namespace Auth.API.Models
{
    public class DailySMSCount
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public int Count { get; set; }
        public DateTime LatestDateTime { get; set; }
    }
}

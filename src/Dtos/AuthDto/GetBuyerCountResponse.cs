/*
 * Holds a single count of buyers as an int.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetBuyerCountResponse
    {
        public int Count { get; set; }
    }
}

/*
 * A list of GetUserReasonsResponseItem entries with a separately stored Count.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class GetUserReasonsResponse
    {
        public int Count { get; set; }
        public List<GetUserReasonsResponseItem> Items { get; set; }
    }
}

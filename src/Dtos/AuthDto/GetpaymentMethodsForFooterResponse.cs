/*
 * Payment method image URLs with a paymentCount kept separately from the list.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class GetpaymentMethodsForFooterResponse
    {
        public int paymentCount { get; set; }
        public List<string> paymentImgUrl { get; set; }
    }
}

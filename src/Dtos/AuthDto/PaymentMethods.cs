/*
 * Holds a payment method count and a list of image URL strings.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class PaymentMethods
    {
        public int paymentCount { get; set; }
        public List<string> paymentImgUrl { get; set; }
    }
}

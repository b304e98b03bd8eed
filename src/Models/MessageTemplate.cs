/*
 * Plain data holder pairing an ActionName with a Message text.
 */
using System;

namespace Auth.API.Models
{
    public class MessageTemplate
    {
        public int Id { get; set; }
        public string ActionName { get; set; }
        public string Message { get; set; }
    }
}

/*
 * Plain data holder pairing an ActionName with Subject and Body text.
 */
using System;

namespace Auth.API.Models
{
    public class EmailTemplate
    {
        public int Id { get; set; }
        public string ActionName { get; set; }
        public string Body { get; set; }
        public string Subject { get; set; }
    }
}

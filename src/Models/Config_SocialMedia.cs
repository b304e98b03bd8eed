/*
 * Holds one social media entry with its name, image URL, sequence number and active flag.
 */
using System;

namespace Auth.API.Models
{
    public class Config_SocialMedia
    {
        public int Id { get; set; }
        public string ImgUrl { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// SeqNo is a string, so any ordering by it compares text, which puts "10" before "9".
        /// </summary>
        public string SeqNo { get; set; }
    }
}

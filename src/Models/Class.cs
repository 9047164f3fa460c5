/*
 * Defines a trainer's group of students. The constructor gives each new instance a fresh GUID id,
 * an empty student list, today's local date as yyyy-MM-dd text and a random join code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BribeRo.Models
{
    public class Class
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string TrainerId { get; set; }
        public string JoinCode { get; set; }
        public List<string> StudentIds { get; set; }
        public string CreatedDate { get; set; }

        public Class()
        {
            Id = Guid.NewGuid().ToString();
            StudentIds = new List<string>();
            CreatedDate = DateTime.Now.ToString("yyyy-MM-dd");
            JoinCode = GenerateJoinCode();
        }

        /// <summary>
        /// Picks each of the six characters independently from 26 uppercase letters and 10 digits,
        /// giving 36^6, about 2.18 billion, possible codes.
        /// </summary>
        private string GenerateJoinCode()
        {
            var random = new Random();
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Repeat(chars, 6)
                .Select(s => s[random.Next(s.Length)]).ToArray());
        }
    }
}

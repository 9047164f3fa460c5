/*
 * Describes one typing drill tied to a lesson. The constructor sets a new GUID id, an empty
 * key-focus list and difficulty 1, while TimeLimit stays null unless assigned.
 */
using System;
using System.Collections.Generic;

namespace BribeRo.Models
{
    public class Drill
    {
        public string Id { get; set; }
        public string LessonId { get; set; }
        public string TextContent { get; set; }
        public List<string> KeyFocus { get; set; }
        public int Difficulty { get; set; }
        public int? TimeLimit { get; set; }

        public Drill()
        {
            Id = Guid.NewGuid().ToString();
            KeyFocus = new List<string>();
            Difficulty = 1;
        }
    }
}

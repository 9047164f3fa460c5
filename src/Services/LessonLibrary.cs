/*
 * Builds the course as a new list of Level objects each time GetDefaultLevels is called, and every
 * level holds one lesson of four drills made by CreateLevel. The level number given to CreateLevel
 * drives the level's Id and Order, the lesson and drill Ids and each drill's Difficulty. The pass
 * marks rise from 10 WPM at 80% accuracy in level 1 to 32 WPM at 90% in level 13.
 */
using System.Collections.Generic;
using BribeRo.Models;

namespace BribeRo.Services
{
    /// <summary>
    /// The built-in 13-level typing course. DataService stores it in app_data.json on first run.
    /// Drills hold only what the lesson window can type: letters, digits, space, Enter and ; , . / ' - = [ ] \
    /// </summary>
    public class LessonLibrary
    {
        /// <summary>
        /// Fresh objects are built on each call, so a caller that edits the returned levels does
        /// not change what a later call returns.
        /// </summary>
        public List<Level> GetDefaultLevels()
        {
            // Arguments run: number, name, required WPM, required accuracy in percent, key focus
            // as space-separated names, then the drill texts in order. A single backslash key is
            // written \\ in level 7, and the \n in levels 12 and 13 are newline characters, typed
            // with Enter.
            return new List<Level>
            {
                CreateLevel(1, "Home Row: A S D F J K L ;", 10, 80, "a s d f j k l ;",
                    "asdf jkl; asdf jkl; fdsa ;lkj fdsa ;lkj",
                    "aa ss dd ff jj kk ll ;; as df jk l; sad lad fad",
                    "a sad lad; a fad; all fall; ask dad; flask",
                    "a lad asks; dad falls; all lads add salad"),
                CreateLevel(2, "Home Row: G H '", 12, 80, "g h '",
                    "fgf jhj fgf jhj gag hah gash hash",
                    "glad hall flag shall gash half",
                    "a glad lad has a flag; dad's hall",
                    "shall a lass haggle; ha ha; has dad's glass"),
                CreateLevel(3, "Top Row: Q W E R T", 14, 82, "q w e r t",
                    "frf ded sws aqa ftf frf ded sws aqa ftf",
                    "we were there; tree sweet; street fret",
                    "the red deer; a great feast; dear sweater",
                    "after water, we wet the street; fast stars"),
                CreateLevel(4, "Top Row: Y U I O P", 15, 82, "y u i o p",
                    "jyj juj kik lol ;p; jyj juj kik lol ;p;",
                    "you pour; yup; pool; joy; toy; open",
                    "your input is quite poor; pile up the hay",
                    "i hope you type it quietly; pop out"),
                CreateLevel(5, "Bottom Row: Z X C V B N M , . /", 16, 84, "z x c v b n m , . /",
                    "aza sxs dcd fvf fbf jnj jmj k,k l.l ;/;",
                    "zoom next civic vent bomb, man, box.",
                    "a brave zebra came back, and mixed.",
                    "van/cab/bus; calm, brave, bench, zinc."),
                CreateLevel(6, "Capital Letters with Shift", 18, 84, "shift",
                    "Alan Bob Carl Dana Eve Fred Gina Hal",
                    "Paris London Rome Oslo Madrid Vienna",
                    "Jack and Jill went to Kent in June.",
                    "The Quick Brown Fox Jumps Over The Lazy Dog."),
                CreateLevel(7, "Punctuation Keys", 18, 85, "; ' , . / - = [ ] \\",
                    "well-known; up-to-date; it's; don't; we're",
                    "a=b; c=d; [x] [y] [z]; path/to/file",
                    "left\\right; [one, two]; x-y=z; 'quoted'",
                    "Lists use [brackets]; sums use =; dates use /."),
                CreateLevel(8, "Number Row", 20, 85, "1 2 3 4 5 6 7 8 9 0",
                    "1 2 3 4 5 6 7 8 9 0 10 20 30 40 50",
                    "123 456 789 0; 2024 1999 365 24 7",
                    "Room 12, floor 3, seat 45; 8 to 10.",
                    "Call 555 0199 at 9; 60 minutes, 24 hours."),
                CreateLevel(9, "Common Words", 22, 86, "e t a o i n s h r",
                    "the and for are but not you all any can her",
                    "was one our out day get has him his how man new",
                    "now old see two way who boy did its let put say she",
                    "about would there their which could other after first"),
                CreateLevel(10, "Short Sentences", 25, 88, "space shift .",
                    "The sun is warm today.",
                    "We walk to school each morning.",
                    "She reads a good book at night.",
                    "Practice makes typing fast and easy."),
                CreateLevel(11, "Longer Sentences", 28, 88, "space shift , ; .",
                    "A steady rhythm matters more than raw speed when you learn to type.",
                    "Keep your wrists relaxed, your back straight, and your eyes on the screen.",
                    "Every key has a home finger; return to the home row after each stroke.",
                    "Good typists look at the text, not at their hands, and they rarely slow down."),
                CreateLevel(12, "Lines of Text", 30, 90, "enter",
                    "Dear Sam,\nThanks for the letter.\nSee you soon.",
                    "Item one\nItem two\nItem three\nItem four",
                    "Roses are red,\nviolets are blue,\ntyping is fun\nand good for you.",
                    "Monday 9 to 5\nTuesday 10 to 6\nWednesday off"),
                CreateLevel(13, "Mastery", 32, 90, "shift enter 0 9 ; ' , . / - = [ ]",
                    "On May 5, 2025, 30 students typed 1200 words each; the best scored 98 percent.",
                    "Keep calm and type on.\nAccuracy first, speed second.\nPractice 15 minutes a day.",
                    "Save it in docs/notes/today.txt, then back it up [twice].",
                    "It's 7 o'clock; the well-known shop at 42 High Street opens at 8.\nWe'll meet there.")
            };
        }

        /// <summary>
        /// Wraps the texts into one Lesson for the level; texts is params, so any number of drills
        /// works, and passing none gives a level whose only lesson has no drills.
        /// </summary>
        private static Level CreateLevel(int number, string name, int requiredWpm, int requiredAccuracy, string keyFocus, params string[] texts)
        {
            // For number 3 this gives lesson_3, and the second text of that level becomes
            // drill_3_2, because drill numbers start at 1 while i starts at 0.
            var lesson = new Lesson { Id = $"lesson_{number}" };
            for (int i = 0; i < texts.Length; i++)
            {
                // Each drill gets its own list from splitting keyFocus on single spaces, so "e t
                // a" gives three entries, while a double space would add an empty entry.
                // Difficulty is simply the level number.
                lesson.Drills.Add(new Drill
                {
                    Id = $"drill_{number}_{i + 1}",
                    LessonId = lesson.Id,
                    TextContent = texts[i],
                    KeyFocus = new List<string>(keyFocus.Split(' ')),
                    Difficulty = number
                });
            }

            // Id and Order both equal the level number, so levels sort in the order they are
            // listed here.
            return new Level
            {
                Id = number,
                Order = number,
                Name = name,
                RequiredWpm = requiredWpm,
                RequiredAccuracy = requiredAccuracy,
                Lessons = new List<Lesson> { lesson }
            };
        }
    }
}

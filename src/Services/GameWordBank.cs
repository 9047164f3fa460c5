/*
 * Picks words at random for the typing games from two fixed arrays, one of short common words and
 * one of long hard words. RandomWord draws one index per call from a single shared Random, and
 * RandomWords repeats that draw, so each word in a list is chosen independently of the others.
 */
using System;
using System.Collections.Generic;

namespace BribeRo.Services
{
    /// <summary>
    /// Words for the typing games: short common words, and longer hard ones of 8 letters or more.
    /// </summary>
    public static class GameWordBank
    {
        private static readonly Random _random = new Random();

        private static readonly string[] _commonWords =
        {
            "the", "and", "cat", "dog", "sun", "run", "jump", "fast", "slow", "home",
            "tree", "bird", "fish", "book", "milk", "rain", "snow", "wind", "fire", "road",
            "king", "ship", "star", "moon", "lake", "hill", "door", "hand", "foot", "ball",
            "game", "time", "word", "type", "key", "desk", "lamp", "cup", "hat", "map",
            "blue", "green", "happy", "light", "water", "apple", "house", "music", "train", "smile"
        };

        private static readonly string[] _hardWords =
        {
            "keyboard", "computer", "absolute", "mountain", "question", "elephant", "together", "strength",
            "backspace", "character", "knowledge", "adventure", "beautiful", "important", "challenge", "chocolate",
            "dangerous", "invisible", "wonderful", "yesterday", "experience", "friendship", "lighthouse", "impossible",
            "rhythmically", "extraordinary", "concentration", "accomplishment", "responsibility", "determination"
        };

        public static string RandomWord(bool hard)
        {
            var words = hard ? _hardWords : _commonWords;
            // Next(words.Length) gives 0 to Length - 1, so the index is always in range; with the
            // 50 common words, for example, it is 0 to 49.
            return words[_random.Next(words.Length)];
        }

        public static List<string> RandomWords(int count, bool hard)
        {
            var words = new List<string>();
            // Each pick is independent, so a list can hold the same word more than once; a count
            // of zero or less skips the loop and returns an empty list.
            for (int i = 0; i < count; i++)
            {
                words.Add(RandomWord(hard));
            }
            return words;
        }
    }
}

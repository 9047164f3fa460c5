/*
 * Synthesizes short tones in memory, wraps each as an 8-bit mono WAV at 22050 Hz and plays it
 * through SoundPlayer. The constructor builds all four sounds up front, each in a pool of four
 * preloaded players. The play methods check the user's sound settings, then step round-robin
 * through a pool. Loading and playback errors are swallowed, so a sound that cannot play is simply
 * silent.
 */
using System;
using System.IO;
using System.Media;
using BribeRo.Models;

namespace BribeRo.Services
{
    public class SoundService
    {
        /// <summary>
        /// Used both to generate samples and in the WAV header; with one byte per sample it is also
        /// the byte rate.
        /// </summary>
        private const int SampleRate = 22050;
        /// <summary>
        /// Each sound gets this many players, each with its own stream, so consecutive plays of one
        /// sound use different players.
        /// </summary>
        private const int PoolSize = 4;
        private readonly SoundPlayer[] _correctMechanical;
        private readonly SoundPlayer[] _correctTypewriter;
        private readonly SoundPlayer[] _errorSound;
        private readonly SoundPlayer[] _completeSound;
        /// <summary>
        /// Per-pool cursors that advance before each play, so the first play uses player 1, not
        /// player 0.
        /// </summary>
        private int _correctMechanicalIndex;
        private int _correctTypewriterIndex;
        private int _errorIndex;
        private int _completeIndex;

        public SoundService()
        {
            // Mechanical: high-pitched square click
            _correctMechanical = BuildPool(BuildClick(1800, 22, true));
            // Typewriter: lower, softer sine click
            _correctTypewriter = BuildPool(BuildClick(700, 35, false));
            // Error: harsh buzz
            _errorSound = BuildPool(BuildClick(180, 90, true));
            // Complete: ascending chime
            _completeSound = BuildPool(BuildChime());
        }

        /// <summary>
        /// Checks run in this order: missing settings or sound turned off, then Silent, then a
        /// wrong key, which always buzzes whatever the style; Typewriter gets its click, and any
        /// other style falls through to the mechanical click.
        /// </summary>
        public void PlayKeystroke(AppSettings settings, bool isCorrect)
        {
            if (settings == null || !settings.SoundEnabled) return;
            if (settings.KeyboardSounds == KeyboardSoundType.Silent) return;

            if (!isCorrect)
            {
                PlayFromPool(_errorSound, ref _errorIndex);
                return;
            }

            if (settings.KeyboardSounds == KeyboardSoundType.Typewriter)
            {
                PlayFromPool(_correctTypewriter, ref _correctTypewriterIndex);
                return;
            }

            PlayFromPool(_correctMechanical, ref _correctMechanicalIndex);
        }

        public void PlayComplete(AppSettings settings)
        {
            if (settings == null || !settings.SoundEnabled) return;
            if (settings.KeyboardSounds == KeyboardSoundType.Silent) return;

            PlayFromPool(_completeSound, ref _completeIndex);
        }

        private static void PlayFromPool(SoundPlayer[] pool, ref int index)
        {
            // With four players the cursor cycles 1, 2, 3, 0, 1, and so on.
            index = (index + 1) % pool.Length;
            SafePlay(pool[index]);
        }

        private static void SafePlay(SoundPlayer player)
        {
            try
            {
                player.Play();
            }
            catch { }
        }

        private static SoundPlayer[] BuildPool(byte[] wavBytes)
        {
            var pool = new SoundPlayer[PoolSize];
            for (int i = 0; i < PoolSize; i++)
            {
                pool[i] = BuildPlayer(wavBytes);
            }
            return pool;
        }

        private static SoundPlayer BuildPlayer(byte[] wavBytes)
        {
            // Each player wraps its own MemoryStream over the shared byte array; a failed Load is
            // ignored and the player is returned anyway.
            var player = new SoundPlayer(new MemoryStream(wavBytes));
            try
            {
                player.Load();
            }
            catch { }
            return player;
        }

        private static byte[] BuildClick(int frequency, int durationMs, bool square)
        {
            // Integer math truncates, so 22 ms gives 22050 * 22 / 1000 = 485 samples.
            int sampleCount = SampleRate * durationMs / 1000;
            var samples = new byte[sampleCount]; // 8-bit mono

            for (int i = 0; i < sampleCount; i++)
            {
                double t = (double)i / SampleRate;
                double wave = Math.Sin(2 * Math.PI * frequency * t);
                if (square)
                {
                    wave = wave >= 0 ? 1.0 : -1.0;
                }

                // Linear decay envelope
                double envelope = 1.0 - (double)i / sampleCount;
                // Halving keeps the amplitude at half scale around the 127 midpoint; the first
                // square sample is 127 + 0.5 * 127 = 190.5, which truncates to 190.
                double value = wave * envelope * 0.5;
                samples[i] = (byte)(127 + value * 127);
            }

            return WrapWav(samples);
        }

        private static byte[] BuildChime()
        {
            // Two-tone ascending chime
            var first = BuildClick(880, 90, false);
            var second = BuildClick(1320, 140, false);

            // Strips the 44-byte header that WrapWav writes and joins the raw samples. The 90 ms
            // tone gives 1984 samples and the 140 ms tone gives 3087, each with its own decay, and
            // they are rewrapped as one 5071-byte data chunk.
            var firstPcm = new byte[first.Length - 44];
            var secondPcm = new byte[second.Length - 44];
            Array.Copy(first, 44, firstPcm, 0, firstPcm.Length);
            Array.Copy(second, 44, secondPcm, 0, secondPcm.Length);

            var combined = new byte[firstPcm.Length + secondPcm.Length];
            Array.Copy(firstPcm, 0, combined, 0, firstPcm.Length);
            Array.Copy(secondPcm, 0, combined, firstPcm.Length, secondPcm.Length);

            return WrapWav(combined);
        }

        private static byte[] WrapWav(byte[] pcm8BitMono)
        {
            int dataLength = pcm8BitMono.Length;
            using var ms = new MemoryStream();
            using var writer = new BinaryWriter(ms);

            writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts everything after this field: 36 header bytes plus the data, so
            // 521 for the 485-sample click; BinaryWriter writes it little-endian, as WAV expects.
            writer.Write(36 + dataLength);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVE"));
            writer.Write(System.Text.Encoding.ASCII.GetBytes("fmt "));
            writer.Write(16); // chunk size
            writer.Write((short)1); // PCM
            writer.Write((short)1); // mono
            writer.Write(SampleRate);
            writer.Write(SampleRate); // byte rate
            writer.Write((short)1); // block align
            writer.Write((short)8); // bits per sample
            writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            writer.Write(dataLength);
            writer.Write(pcm8BitMono);

            return ms.ToArray();
        }
    }
}

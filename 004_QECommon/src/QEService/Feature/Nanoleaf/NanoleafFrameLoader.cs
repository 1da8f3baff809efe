/*
 * Parses animation text written as C-style array rows into frames of RGB byte triples. Each
 * non-comment line containing brace triplets becomes one frame. Comment lines supply the LED count
 * and frames per second. File, text and stream input all go through LoadLines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace QEService.Feature.Nanoleaf
{
    public static class NanoleafFrameLoader
    {
        /// <summary>
        /// Matches a brace group of three 1–2 digit hex bytes; for example, {0xFF, 0x00, 0x10}
        /// yields 255, 0 and 16.
        /// </summary>
        private static readonly Regex s_Triplet = new(@"\{\s*0x[0-9A-Fa-f]{1,2}\s*,\s*0x[0-9A-Fa-f]{1,2}\s*,\s*0x[0-9A-Fa-f]{1,2}\s*\}", RegexOptions.Compiled);
        private static readonly Regex s_HexByte = new(@"0x([0-9A-Fa-f]{1,2})", RegexOptions.Compiled);

        public record AnimationData(int LedCount, int Fps, List<byte[][]> Frames);

        public static AnimationData Load(string filePath)
        {
            string[] lines = File.ReadAllLines(filePath);
            return LoadLines(lines);
        }

        public static AnimationData LoadFromText(string text)
        {
            // On CRLF text each line keeps a trailing carriage return, which the Trim in LoadLines
            // removes.
            string[] lines = text.Split('\n');
            return LoadLines(lines);
        }

        public static AnimationData LoadFromStream(Stream stream)
        {
            using StreamReader reader = new StreamReader(stream);
            List<string> lines = [];
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                lines.Add(line);
            }

            return LoadLines(lines);
        }

        private static AnimationData LoadLines(IEnumerable<string> rawLines)
        {
            List<byte[][]> frames = [];
            int ledCount = 0;
            int fps = 0;

            foreach (var raw in rawLines)
            {
                string line = raw.Trim();
                if (line.Length == 0) continue;

                if (line.StartsWith("/*") || line.StartsWith("//"))
                {
                    var ledMatch = Regex.Match(line, @"(\d+)\s*LEDs?", RegexOptions.IgnoreCase);
                    if (ledMatch.Success) ledCount = int.Parse(ledMatch.Groups[1].Value);
                    var fpsMatch = Regex.Match(line, @"(\d+)\s*fps", RegexOptions.IgnoreCase);
                    if (fpsMatch.Success) fps = int.Parse(fpsMatch.Groups[1].Value);
                    continue;
                }

                MatchCollection triplets = s_Triplet.Matches(line);
                // Lines with no triplets are skipped silently. Frames may differ in length, and
                // the LED count is not checked against them.
                if (triplets.Count > 0)
                {
                    byte[][] rgbs = new byte[triplets.Count][];
                    for (int i = 0; i < triplets.Count; i++)
                    {
                        var bytes = s_HexByte.Matches(triplets[i].Value);
                        if (bytes.Count >= 3)
                        {
                            rgbs[i] = new byte[]
                            {
                                Convert.ToByte(bytes[0].Groups[1].Value, 16),
                                Convert.ToByte(bytes[1].Groups[1].Value, 16),
                                Convert.ToByte(bytes[2].Groups[1].Value, 16),
                            };
                        }
                    }

                    frames.Add(rgbs);
                }
            }

            // Without a comment count, the first frame's triplet count is used; with no frames the
            // count stays 0.
            if (ledCount == 0 && frames.Count > 0)
            {
                ledCount = frames[0].Length;
            }

            // A missing or zero rate falls back to 10 frames per second.
            if (fps == 0)
            {
                fps = 10;
            }

            return new AnimationData(ledCount, fps, frames);
        }
    }
}

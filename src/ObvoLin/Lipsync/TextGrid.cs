/*
 * Reads an interval-tier text file by fixed line positions. Header values sit at fixed offsets,
 * and each tier's header is followed by its intervals, four lines each. parse_file must run before
 * GetTier, which reads Tiers. Each value is taken from the text after '=' on its line.
 */
using System.IO;
using System;
using System.Globalization;
using static ObvoLin.Lipsync.TextGrid;

namespace ObvoLin.Lipsync {
    public class TextGrid {

        string path;
        public float XMin, XMax;
        public IntervalTier[] Tiers;

        public TextGrid(string p) {
            this.path = p;
        }

        /// <summary>
        /// Returns false only when the file is missing. A short or malformed file throws
        /// IndexOutOfRangeException or FormatException instead.
        /// </summary>
        public bool parse_file() {
            if(!File.Exists(path)) { return false; }
            var lines = File.ReadAllLines(path);
            XMin = ParseFloatValue(lines[3]);
            XMax = ParseFloatValue(lines[4]);
            int size = ParseIntValue(lines[6]);
            Tiers = new IntervalTier[size];
            int startLine = 8;
            // ParseTier reports through startLine where the next tier begins.
            for (int i = 0; i < size; i++) {
                Tiers[i] = ParseTier(startLine, out startLine, lines);
            }
            return true;
        }

        public IntervalTier GetTier(string name) {
            for(int i = 0; i < Tiers.Length; i++) {
                if(Tiers[i].Name == name) return Tiers[i];
            }
            return null;
        }

        /// <summary>
        /// The name, bounds and interval count sit at offsets 2 to 5 from startLine, and intervals
        /// start at offset 6. A tier at 8 with 2 intervals reads them at 14 and 18 and returns 22
        /// as the next tier's start.
        /// </summary>
        private IntervalTier ParseTier(int startLine, out int endLine, string[] lines) {
            endLine = startLine;
            var name = ParseStringValue(lines[startLine + 2]);
            var xmin = ParseFloatValue(lines[startLine + 3]);
            var xmax = ParseFloatValue(lines[startLine + 4]);
            int size = ParseIntValue(lines[startLine + 5]);
            var tier = new IntervalTier(xmin, xmax, name, size);
            int currentline = startLine + 6;
            for (int i = 0; i < size; i++) {
                tier.Intervals[i] = ParseInterval(currentline, lines);
                currentline += 4;
            }
            endLine = currentline;
            return tier;
        }

        /// <summary>
        /// The first line of each interval block is skipped; the bounds and text are on the next
        /// three lines.
        /// </summary>
        private Interval ParseInterval(int startLine, string[] lines) {
            return new Interval() {
                XMin = ParseFloatValue(lines[startLine + 1]),
                XMax = ParseFloatValue(lines[startLine + 2]),
                Text = ParseStringValue(lines[startLine + 3])
            };
        }

        /// <summary>
        /// Keeps only the text between the first and second '=', and turns every double quote into
        /// a space before trimming.
        /// </summary>
        private string ParseStringValue(string line) {
            return line.Split('=')[1].Replace('"', ' ').Trim();
        }

        private float ParseFloatValue(string line) {
            return float.Parse(line.Split('=')[1].Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses with the current culture, while floats use the invariant culture.
        /// </summary>
        private int ParseIntValue(string line) {
            return int.Parse(line.Split('=')[1].Trim());
        }

        public class Interval {
            public float XMin, XMax;
            public string Text;
        }

        public class IntervalTier {
            public float XMin, XMax;
            public string Name;
            public Interval[] Intervals;
            public IntervalTier(float xmin, float xmax, string name, int size) {
                this.XMin = xmin;
                this.XMax = xmax;
                this.Name = name;
                this.Intervals = new Interval[size];
            }
        }
    }
}

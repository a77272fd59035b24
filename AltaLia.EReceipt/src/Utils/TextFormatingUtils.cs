/*
 * Fixed-width text helpers, written as string extensions. SplitByLines wraps a string into lines
 * at spaces, and AlignLine sends a line to one of three padding methods. Each padding method pads
 * text shorter than width with spaces and returns text of exactly width unchanged. Longer text is
 * cut into width-sized pieces, and each piece is padded and ends with a line break.
 */
#nullable enable
using AltaLia.EReceipt.SharedModels;
using System.Collections.Generic;
using System.Text;

namespace AltaLia.EReceipt.Utils
{
    public static class TextFormatingUtils
    {
        public static IEnumerable<string> SplitByLines(this string text, int width)
        {
            // Splitting on single spaces means runs of spaces give empty words, and an empty text
            // yields one empty line.
            var words = text.Split(' ');
            var lines = new List<string>();
            var line = new List<string>();
            var lineLength = 0;

            // A word fits when the running length plus the word plus one separator stays within
            // width. For width 10 and "aaa bbb cccc", the length reaches 4 and then 8; 8+4+1=13
            // wraps, giving "aaa bbb" and "cccc". A word longer than width stands alone on its own
            // over-long line.
            foreach (var word in words)
                if (lineLength + word.Length + 1 > width)
                {
                    if (line.Count != 0) lines.Add(string.Join(" ", line));
                    line.Clear();
                    line.Add(word);
                    lineLength = word.Length;
                }
                else
                {
                    line.Add(word);
                    lineLength += word.Length + 1;
                }

            if (line.Count != 0) lines.Add(string.Join(" ", line));

            return lines;
        }
        
        public static string AlignLine(this string text, int width, Align align)
        {
            return align switch
            {
                Align.Left => AlignLeft(text, width),
                Align.Center => AlignCenter(text, width),
                Align.Right => AlignRight(text, width),
                _ => text
            };
        }

        public static string AlignCenter(this string text, int width)
        {
            if (text.Length == width)
                return text;

            if (text.Length > width)
            {
                var builder = new StringBuilder();
                var length = text.Length;
                var sectionLength = width;
                // The loop advances by width, so it needs a width of at least 1. For width 4 and
                // "abcdefghij" the pieces are "abcd", "efgh" and "ij", the last becoming " ij ".
                // The result ends with a newline.
                for (int i = 0; i < length; i += sectionLength)
                {
                    if (i + sectionLength > length)
                        sectionLength = length - i;

                    builder.AppendLine(AlignCenter(text.Substring(i, sectionLength), width));
                }

                return builder.ToString();
            }
            else
            {
                // An odd leftover goes to the right: "abc" in width 10 gets 3 spaces before and 4
                // after.
                var start = (width - text.Length) / 2;
                var end = width - text.Length - start;
                return new string(' ', start) + text + new string(' ', end);
            }
        }

        public static string AlignLeft(this string text, int width)
        {
            if (text.Length == width)
                return text;

            if (text.Length > width)
            {
                var builder = new StringBuilder();
                var length = text.Length;
                var sectionLength = width;
                for (int i = 0; i < length; i += sectionLength)
                {
                    if (i + sectionLength > length)
                        sectionLength = length - i;

                    builder.AppendLine(AlignLeft(text.Substring(i, sectionLength), width));
                }

                return builder.ToString();
            }
            else
            {
                var end = width - text.Length;
                return text + new string(' ', end);
            }
        }

        public static string AlignRight(this string text, int width)
        {
            if (text.Length == width)
                return text;

            if (text.Length > width)
            {
                var builder = new StringBuilder();
                var length = text.Length;
                var sectionLength = width;
                for (int i = 0; i < length; i += sectionLength)
                {
                    if (i + sectionLength > length)
                        sectionLength = length - i;

                    builder.AppendLine(AlignRight(text.Substring(i, sectionLength), width));
                }

                return builder.ToString();
            }
            else
            {
                // Padding goes on the left, so "ab" in width 5 becomes "   ab".
                var start = width - text.Length;
                return new string(' ', start) + text;
            }
        }
    }
}

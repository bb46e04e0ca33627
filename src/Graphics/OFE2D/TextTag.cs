/*
 * Holds one tag's keyword, its text, its value string and whether it closes or self-closes. The
 * accessors turn the value into an int, float or color, and fall back to a default when the value
 * can't be read.
 */
using System;

namespace TorvoTro.OFE.Graphics.OFE2D
{
    class TextTag
    {
        /// <summary>
        /// Any parse failure, including an empty value, gives 0 instead of throwing; for example
        /// "12" gives 12, but "1.5" gives 0.
        /// </summary>
        public int IntValue { get { try { return Int32.Parse(this.Value); } catch (Exception) { return 0; } } }
        public float FloatValue
        {
            get
            {
                // A blank value gives 0, while text that isn't a number gives NaN, so the two
                // cases stay apart.
                if (String.IsNullOrWhiteSpace(this.Value)) return 0;
                try
                {
                    // Parsing takes the invariant culture, so the decimal separator is a point on
                    // every machine.
                    return Single.Parse(this.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return Single.NaN;
                }
            }
        }

        public string KeywordText;
        public Keyword Key;
        public string Value;
        public bool IsClosing, IsSelfClosing;

        /// <summary>
        /// KeywordText and Value start empty, not null, so the accessors can read them directly.
        /// </summary>
        public TextTag() : this(Keyword.None) { }
        public TextTag(Keyword key)
        {
            KeywordText = string.Empty;
            Value = string.Empty;
            this.Key = key;
        }

        public bool IsInvalidOrUnrecognized { get { if (this.Key == Keyword.Invalid || this.Key == Keyword.Unrecognized) return true; return false; } }

        public Color GetColor()
        {
            Color c = Color.None;
            if (this.Value.Length > 0 && this.Value[0] == '#')
            {
            }
            else
            {
                // Names match regardless of case, so "BLUE" gives Color.Blue; any other name gives
                // Color.None.
                switch (this.Value.ToLowerInvariant())
                {
                    case ("blue"): return Color.Blue;
                    case ("red"): return Color.Red;
                    default:
                        return Color.None;
                }
            }
            return c;
        }

        public enum Keyword { None, Invalid, Unrecognized,
            Beat, Bold, Color, Italics, Link, LineBreak, Literal, Strikethrough, Subscript, Superscript, Tab, Underline }
    }
}

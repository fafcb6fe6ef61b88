// Stand-in for Mono.Android's Android.Graphics, Android.Text (input types, text change args, spanned HTML) and AndroidX.Core.Text.HtmlCompat.
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Android.Text;

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint argb;

        public Color(int argb) { this.argb = unchecked((uint)argb); }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));

        /// <summary>
        /// Only hex digits are read, and a missing '#' is accepted, whereas Android also takes
        /// names such as "red" and rejects other forms with IllegalArgumentException.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var argb = uint.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber);
            return new Color(unchecked((int)(colorString.Length == 7 ? argb | 0xFF000000 : argb)));
        }
    }

    public class Typeface : Java.Lang.Object
    {
    }

    public enum TypefaceStyle { Bold = 1 }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1 }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }

        public string Text { get; }
    }

    public interface ISpanned
    {
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace AndroidX.Core.Text
{
    public static class HtmlCompat
    {
        public const int FromHtmlModeLegacy = 0;

        /// <summary>
        /// The flags are ignored, and the result is plain text with each link's URL appended in
        /// parentheses rather than kept as a clickable span.
        /// </summary>
        public static ISpanned FromHtml(string source, int flags) => new Spanned(source);

        class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string text;

            internal Spanned(string html)
            {
                var text = Regex.Replace(html, @"<a\s+href\s*=\s*""([^""]*)""\s*>(.*?)</a>", "$2 ($1)", RegexOptions.Singleline);
                text = Regex.Replace(text, @"</p>|<br\s*/?>", "\n");
                this.text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Trim();
            }

            public override string ToString() => text;
        }
    }
}

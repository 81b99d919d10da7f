/*
 * Turns a template with single-digit placeholders into label-styled spans, placing each argument,
 * in order, as a bold span after each template piece.
 */
using System;
using Xamarin.Forms;
using RegularExpressions = System.Text.RegularExpressions;

namespace CALBEREL.SoldeTor.ExtensionMethods
{
    public static class ExtensionMethodsFormattedString
    {
        public static FormattedString Create(this FormattedString value, Label label, params string[] texts)
        {
            // Null or empty texts leave value untouched.
            if (texts != null && 0 < texts.Length)
            {
                var argumentCount = texts.Length;
                var argumentIndex = 1;

                foreach (var text in RegularExpressions.Regex.Split(texts[0], @"\{\d\}"))
                {
                    value.Spans.Add(new Span { FontAttributes = label.FontAttributes, FontFamily = label.FontFamily, FontSize = label.FontSize, Text = text });
                    // The placeholder digit is ignored; for "Hi {0}!" with argument "A", spans are
                    // "Hi ", bold "A", "!", then an empty bold span.
                    value.Spans.Add(new Span { FontAttributes = label.FontAttributes | FontAttributes.Bold, FontFamily = label.FontFamily, FontSize = label.FontSize, Text = (argumentIndex < argumentCount) ? texts[argumentIndex++] : string.Empty });
                }
            }

            return value;
        }
    }
}

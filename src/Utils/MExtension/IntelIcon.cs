/*
 * Markup extension that turns an IntelIconCode value into the one-character string at that Unicode
 * code point, for use as glyph text.
 */
using System;
using System.Windows.Markup;

namespace SetupRST.Utils.MExtension
{
    [MarkupExtensionReturnType]
    public class IntelIcon : MarkupExtension
    {
        public IntelIconCode Icon { get; set; }

        public static string GetValue(IntelIconCode icon)
        {
            return Char.ConvertFromUtf32((int)icon);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Char.ConvertFromUtf32((int)Icon);
        }
    }
}

namespace SetupRST.Utils.MExtension
{
    /// <summary>
    /// Icon glyphs; each value is the glyph's Unicode code point.
    /// </summary>
    public enum IntelIconCode
    {
    }
}

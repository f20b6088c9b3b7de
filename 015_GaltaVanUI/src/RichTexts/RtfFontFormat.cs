/*
 * Enumerations give font family, pitch and character set codes for rich-text font entries; family
 * and pitch use separate bits, so one of each can be ORed into a single value.
 */
namespace GaltaVan.UI.RichTexts
{
    internal enum RtfFontFamily
    {
        /// <summary>
        /// Family codes start at bit 4, e.g. Swiss is 2 &lt;&lt; 4 = 32, which leaves the low bits
        /// free for pitch.
        /// </summary>
        DontCare = 0 << 4,
        Roman = 1 << 4,
        Swiss = 2 << 4,
        Modern = 3 << 4,
        Script = 4 << 4,
        Decor = 5 << 4
    }

    internal enum RtfFontPitch
    {
        Default = 0,
        Fixed = 1,
        Variable = 2,
        Mono = 1 << 3,
        /// <summary>
        /// Mask is 3 + 8 = 11, covering the Fixed and Variable bits (0–1) plus Mono (bit 3).
        /// </summary>
        Mask = 3 + 8
    }

    internal enum RtfCharSet
    {
        Ansi = 0,
        Default = 1,
        Symbol = 2,

        ShiftJis = 128,
        Hangeul = 129,  // aka Korean Wansung
        GB2312 = 134,
        ChineseBig5 = 136,
        OEM = 255,

        Johab = 130,
        Hebrew = 177,
        Arabic = 178,
        Greek = 161,
        Turkish = 162,
        Thai = 222,
        EastEurope = 238,
        Russian = 204  // Cyrillic
    }
}

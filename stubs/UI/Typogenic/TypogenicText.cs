// Stand-in for Typogenic: the 3D text component holding its text and size, and the font's glyph table (no mesh is built).
using System.Collections.Generic;
using UnityEngine;

public class TypogenicText : MonoBehaviour
{
    private string m_text = string.Empty;

    public string Text
    {
        get { return m_text; }
        set { m_text = value ?? string.Empty; }
    }

    public float Size = 16f;
}

public class TypogenicFont : ScriptableObject
{
    public TGlyphTable Glyphs = new TGlyphTable();
}

public class TGlyphTable : Dictionary<int, TGlyph>
{
    /// <summary>The glyph of this character, or null when the font lacks it.</summary>
    public TGlyph Get(int charCode)
    {
        TGlyph glyph;
        return TryGetValue(charCode, out glyph) ? glyph : null;
    }
}

public class TGlyph
{
    public float xAdvance;
    public Dictionary<int, float> Kerning = new Dictionary<int, float>();

    public float GetKerning(int nextCharCode)
    {
        float amount;
        return Kerning.TryGetValue(nextCharCode, out amount) ? amount : 0f;
    }
}

// Stands in for NGUI: the widgets (UIRect, UIWidget, UISprite, UITexture, UILabel), the atlas and UIRoot.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Anything NGUI draws or groups: has an alpha.
/// </summary>
public class UIRect : MonoBehaviour
{
    private float m_alpha = 1f;

    public virtual float alpha
    {
        get { return m_alpha; }
        set { m_alpha = value; }
    }
}

/// <summary>
/// A drawn rectangle: colour (its alpha is the widget's alpha), size, depth and texture. A change
/// marks the widget until its panel rebuilds.
/// </summary>
public class UIWidget : UIRect
{
    private Color m_color = Color.white;
    private int m_width = 100;
    private int m_height = 100;
    private int m_depth;
    private Texture m_mainTexture;

    internal bool m_changed = true;

    public Color color
    {
        get { return m_color; }
        set { m_color = value; m_changed = true; }
    }

    public override float alpha
    {
        get { return m_color.a; }
        set { m_color.a = value; m_changed = true; }
    }

    public int width
    {
        get { return m_width; }
        set { m_width = Math.Max(0, value); m_changed = true; }
    }

    public int height
    {
        get { return m_height; }
        set { m_height = Math.Max(0, value); m_changed = true; }
    }

    public int depth
    {
        get { return m_depth; }
        set { m_depth = value; m_changed = true; }
    }

    public Texture mainTexture
    {
        get { return m_mainTexture; }
        set { m_mainTexture = value; m_changed = true; }
    }

    /// <summary>
    /// Puts the widget on whole pixels: its local position is rounded.
    /// </summary>
    public void MakePixelPerfect()
    {
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3((float)Math.Round(pos.x), (float)Math.Round(pos.y), pos.z);
        m_changed = true;
    }

    /// <summary>
    /// Marks the widget for its panel's next rebuild.
    /// </summary>
    public void MarkAsChanged()
    {
        m_changed = true;
    }
}

/// <summary>
/// A widget drawn from an image: how much of it is filled and how it is mirrored.
/// </summary>
public class UIBasicSprite : UIWidget
{
    public enum Flip
    {
        Nothing,
        Horizontally,
        Vertically,
    }

    private float m_fillAmount = 1f;
    private Flip m_flip = Flip.Nothing;

    public float fillAmount
    {
        get { return m_fillAmount; }
        set { m_fillAmount = Math.Max(0f, Math.Min(1f, value)); m_changed = true; }
    }

    public Flip flip
    {
        get { return m_flip; }
        set { m_flip = value; m_changed = true; }
    }
}

/// <summary>
/// A sprite drawn from the atlas by name. The art is not shipped, so the atlas holds the names the
/// game puts on its sprites.
/// </summary>
public class UISprite : UIBasicSprite
{
    private string m_spriteName;

    public UIAtlas atlas
    {
        get { return UIAtlas.Shared; }
    }

    public string spriteName
    {
        get { return m_spriteName; }
        set
        {
            m_spriteName = value;
            UIAtlas.Shared.AddSprite(value);
            m_changed = true;
        }
    }
}

/// <summary>
/// A widget drawn from a whole texture (mainTexture).
/// </summary>
public class UITexture : UIBasicSprite
{
}

/// <summary>
/// A widget that prints text.
/// </summary>
public class UILabel : UIWidget
{
    public enum Effect
    {
        None,
        Outline,
    }

    private string m_text = "";

    public int fontSize = 16;
    public int spacingX;
    public int spacingY;
    public Effect effectStyle = Effect.None;
    public Color effectColor = Color.white;
    public bool applyGradient;
    public Color gradientTop = Color.white;
    public Color gradientBottom = Color.white;

    public string text
    {
        get { return m_text; }
        set { m_text = value ?? ""; m_changed = true; }
    }

    /// <summary>
    /// The size the text takes when printed: a narrow (ASCII) character is half the font size wide,
    /// any other a whole font size, plus spacingX after each; each line is a font size high, with
    /// spacingY between lines.
    /// </summary>
    public Vector2 printedSize
    {
        get
        {
            if (m_text.Length == 0)
            {
                return new Vector2(0f, 0f);
            }
            string[] lines = m_text.Split('\n');
            float widest = 0f;
            foreach (string line in lines)
            {
                float lineWidth = 0f;
                foreach (char c in line)
                {
                    lineWidth += (c < 128 ? fontSize * 0.5f : fontSize) + spacingX;
                }
                widest = Math.Max(widest, lineWidth);
            }
            float high = lines.Length * fontSize + (lines.Length - 1) * spacingY;
            return new Vector2(widest, high);
        }
    }
}

/// <summary>
/// One sprite of an atlas.
/// </summary>
public class UISpriteData
{
    public string name;
}

/// <summary>
/// The sprite sheet the sprites are drawn from. The art is not shipped: the one atlas holds every
/// sprite name that the game has put on a sprite.
/// </summary>
public class UIAtlas : MonoBehaviour
{
    private static UIAtlas s_shared;

    private readonly Dictionary<string, UISpriteData> m_sprites = new Dictionary<string, UISpriteData>();

    internal static UIAtlas Shared
    {
        get
        {
            if (s_shared == null)
            {
                s_shared = new GameObject("UIAtlas").AddComponent<UIAtlas>();
            }
            return s_shared;
        }
    }

    internal void AddSprite(string name)
    {
        if (!string.IsNullOrEmpty(name) && !m_sprites.ContainsKey(name))
        {
            UISpriteData data = new UISpriteData();
            data.name = name;
            m_sprites.Add(name, data);
        }
    }

    /// <summary>
    /// The sprite of that name, or null when the atlas has none.
    /// </summary>
    public UISpriteData GetSprite(string name)
    {
        UISpriteData data;
        if (name != null && m_sprites.TryGetValue(name, out data))
        {
            return data;
        }
        return null;
    }
}

/// <summary>
/// The top of an NGUI hierarchy: the screen height range it lays out for.
/// </summary>
public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;
}

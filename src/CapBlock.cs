using UnityEngine;

/// <summary>
/// One piece on the board: its colour, its special kind and the sprite object that shows it. The
/// sprite objects are copies of the scene template "CapsPool/CapInstance" under the game area, and
/// GamePool recycles them. GameLogic names a placed piece "Block(x,y)" after its cell, so a tap or a
/// swipe on that object reaches the cell.
/// </summary>
public class CapBlock
{
    /// <summary>Depth of a piece in row 0; each row below draws a little higher.</summary>
    private const int BaseDepth = 100;

    private static CapBlock s_capInstance;

    /// <summary>
    /// The template piece. Its parent is the panel every piece, cage and star effect lives in. The
    /// template itself stays hidden.
    /// </summary>
    public static CapBlock m_capInstance
    {
        get
        {
            // Found again when the scene it came from is gone.
            if (s_capInstance == null || s_capInstance.m_blockTransform == null)
            {
                Transform template = GameState.Instance.GameArea.transform.FindChild("CapsPool/CapInstance");
                template.gameObject.SetActive(false);
                s_capInstance = new CapBlock(template);
            }
            return s_capInstance;
        }
    }

    public Transform m_blockTransform;

    /// <summary>Overlay lit while the piece is selected; hidden otherwise.</summary>
    public UISprite m_addColorSprite;

    private UISprite m_sprite;
    private UILabel m_hpLabel;
    private int m_hp;

    public TBlockColor color { get; private set; }

    public TSpecialBlock special { get; private set; }

    public BlockState CurState;

    /// <summary>Seconds the piece takes to shrink away when it is eaten.</summary>
    public float EatDuration;

    /// <summary>The next eat skips the shrinking and removes the piece at once.</summary>
    public bool PlayEatEffectImmediately;

    public bool IsHighLight;

    /// <summary>
    /// Steps left on a time bomb, or hits left on a nut; shown on the piece for time bombs.
    /// </summary>
    public int Hp
    {
        get { return m_hp; }
        set
        {
            m_hp = value;
            RefreshHp();
        }
    }

    public Transform parent
    {
        get { return m_blockTransform.parent; }
    }

    /// <summary>
    /// A new piece: a copy of the template, beside it, shown and hit-testable.
    /// </summary>
    public CapBlock() : this(CreateBlockObject())
    {
    }

    private CapBlock(Transform blockTransform)
    {
        m_blockTransform = blockTransform;
        m_sprite = blockTransform.GetComponent<UISprite>();
        m_addColorSprite = blockTransform.FindChild<UISprite>("AddColor");
        m_hpLabel = blockTransform.FindChild<UILabel>("HP");
        Reset();
    }

    private static Transform CreateBlockObject()
    {
        Transform template = m_capInstance.m_blockTransform;
        GameObject obj = Object.Instantiate(template.gameObject) as GameObject;
        obj.transform.parent = template.parent;
        obj.transform.localPosition = Vector3.zero;
        obj.name = "BlockNull";
        // Taps and swipes find the piece by a raycast against this collider.
        if (obj.GetComponent<BoxCollider>() == null)
        {
            obj.AddComponent<BoxCollider>();
        }
        obj.SetActive(true);
        return obj.transform;
    }

    /// <summary>
    /// Sprite of a collect key in the heads and missions, e.g. Red gives "Collectccard1".
    /// </summary>
    public static string CollectColorToIcon(TBlockColor color)
    {
        return "Collectccard" + (int)color;
    }

    /// <summary>
    /// Back to a blank piece, as GamePool hands it out again.
    /// </summary>
    public void Reset()
    {
        color = TBlockColor.None;
        special = TSpecialBlock.Normal;
        m_hp = 0;
        CurState = BlockState.Normal;
        IsHighLight = false;
        PlayEatEffectImmediately = false;
        m_addColorSprite.alpha = 0;
        m_addColorSprite.gameObject.SetActive(false);
        m_blockTransform.localScale = Vector3.one;
        SetVisible(true);
        RefreshSprite();
    }

    /// <summary>
    /// Gives the piece its colour and kind, and shows them.
    /// </summary>
    public void SetBlock(TBlockColor blockColor, TSpecialBlock blockSpecial)
    {
        color = blockColor;
        special = blockSpecial;
        RefreshSprite();
    }

    /// <summary>
    /// True for the six piece colours, whatever the special.
    /// </summary>
    public bool IsColorBlock()
    {
        return color >= TBlockColor.Red && color <= TBlockColor.Purple;
    }

    public Vector3 GetPosition()
    {
        return m_blockTransform.localPosition;
    }

    public void SetActive(bool active)
    {
        m_blockTransform.gameObject.SetActive(active);
    }

    /// <summary>
    /// Hides or shows the sprites while the object stays active and keeps its place.
    /// </summary>
    public void SetVisible(bool visible)
    {
        m_sprite.enabled = visible;
        m_hpLabel.enabled = visible;
    }

    /// <summary>
    /// Scale relative to the board's piece size: one is a piece at rest.
    /// </summary>
    public void SetScale(Vector3 scale)
    {
        float birdScale = GameZone.Singleton.BirdScale;
        m_blockTransform.localScale = new Vector3(scale.x * GameLogic.BlockScaleX * birdScale, scale.y * GameLogic.BlockScaleY * birdScale, 1f);
    }

    /// <summary>
    /// The piece draws at depth, its overlay one above and its countdown two above.
    /// </summary>
    public void SetBaseDepth(int depth)
    {
        m_sprite.depth = depth;
        m_addColorSprite.depth = depth + 1;
        m_hpLabel.depth = depth + 2;
    }

    /// <summary>
    /// Depth of a piece at rest in row y: lower rows draw over higher ones, and every piece stays
    /// under the cages (150 + y).
    /// </summary>
    public void SetDepthByPosition(int y)
    {
        SetBaseDepth(BaseDepth + y * 3);
    }

    /// <summary>
    /// Countdown digits turn red when three steps or fewer are left.
    /// </summary>
    public void SetHPColor(UISprite sprite)
    {
        sprite.color = GetHpColor();
    }

    private Color GetHpColor()
    {
        if (m_hp <= 3)
        {
            return new Color(1f, 0.25f, 0.25f, 1f);
        }
        return Color.white;
    }

    private void RefreshSprite()
    {
        string colorName = GameEnumHelper.Instance.GetBlockColorStr(color);
        switch (special)
        {
            case TSpecialBlock.Normal:
                m_sprite.spriteName = colorName;
                break;
            case TSpecialBlock.EatAColor:
            case TSpecialBlock.Gift:
            case TSpecialBlock.Nut:
            case TSpecialBlock.WenXiang:
                m_sprite.spriteName = special.ToString();
                break;
            case TSpecialBlock.Rune:
                m_sprite.spriteName = GamePool.Instance.GetRuneSpriteName(color);
                break;
            default:
                // e.g. "red_EatLineDir0" or "blue_TimeBomb"
                m_sprite.spriteName = colorName + "_" + special;
                break;
        }
        RefreshHp();
    }

    private void RefreshHp()
    {
        bool showHp = special == TSpecialBlock.TimeBomb;
        m_hpLabel.gameObject.SetActive(showHp);
        if (showHp)
        {
            m_hpLabel.text = m_hp.ToString();
            m_hpLabel.color = GetHpColor();
        }
    }
}

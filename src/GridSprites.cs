/*
 * GridSpriteLayer clones a sprite prefab under a fresh wrapper GameObject and forwards common
 * UISprite properties to the clone. When the clone has no UISprite, getters return defaults and
 * most setters do nothing; depth instead spreads across child sprites. GridSprites collects every
 * visual layer belonging to one board cell and destroys all of them in DestoryLayers. SetBigGrid
 * records the big grid's sprite and its Life children, so SetBigGridDepth can restack them later.
 */
using UnityEngine;
using System.Collections.Generic;

public class GridSpriteLayer
{
    static readonly int LAYER_SIZE1 = 68;

    GameObject m_instance;
    GameObject m_obj;
    UISprite m_img;

    /// <summary>
    /// The wrapper is placed beside the template under the same parent, and the clone becomes the
    /// wrapper's child. Both are reset to zero position and unit scale, so the layer starts at the
    /// parent's origin.
    /// </summary>
    public GridSpriteLayer(GameObject instance, string name)
    {
        m_obj = new GameObject();
        m_obj.transform.parent = instance.transform.parent;
        m_obj.transform.localPosition = Vector3.zero;
        m_obj.transform.localScale = Vector3.one;
        m_obj.name = name;

        m_instance = (GameObject)MonoBehaviour.Instantiate(instance);
        m_instance.transform.parent = m_obj.transform;
        m_instance.transform.localPosition = Vector3.zero;
        m_instance.transform.localScale = Vector3.one;
        m_instance.name = "Instance";
        m_img = m_instance.GetComponent<UISprite>();
    }

    /// <summary>
    /// When a UISprite exists, only that component is destroyed directly. The clone is still
    /// removed because it is a child of m_obj, and Unity destroys children along with their parent.
    /// </summary>
    public static void Destroy(GridSpriteLayer layer)
    {
        if (layer == null) { return; }

        if (layer.m_img != null)
        {
            MonoBehaviour.Destroy(layer.m_img);
        }
        else if (layer.m_instance != null)
        {
            MonoBehaviour.Destroy(layer.m_instance);
        }
        if (layer.m_obj != null)
        {
            MonoBehaviour.Destroy(layer.m_obj);
        }
    }

    public void MakePixelPerfect()
    {
        if (m_img != null)
        {
            m_img.MakePixelPerfect();
        }
    }

    public void MarkAsChanged()
    {
        if (m_img != null)
        {
            m_img.MarkAsChanged();
        }
    }

    public int depth
    {
        get { return m_img == null ? 0 : m_img.depth; }
        // Without a UISprite, each child sprite of the clone gets the value plus its child index.
        // For value 10 and three children, the depths are 10, 11 and 12, which keeps the
        // children's stacking order.
        set {
            if (m_img != null)
            {
                m_img.depth = value;
            }
            else  // if is m_instance
            {
                for (int i = 0; i < m_instance.transform.childCount; ++i)
                {
                    UISprite t = m_instance.transform.GetChild(i).GetComponent<UISprite>();
                    if (t != null)
                    {
                        t.depth = value + i;
                    }
                }
            }
        }
    }

    public bool enabled
    {
        get { return m_img == null ? false : m_img.enabled; }
        set {
            if (m_img != null)
            {
                m_img.enabled = value;
            }
        }
    }

    /// <summary>
    /// Both branches give the cloned instance, not the wrapper. The transform property below
    /// returns the wrapper, which is what positioning should move.
    /// </summary>
    public GameObject gameObject
    {
        get { return m_img != null ? m_img.gameObject : m_instance; }
    }

    public Transform transform
    {
        get { return m_obj == null ? null : m_obj.transform; }
    }

    public int width
    {
        get { return m_img == null ? 0 : m_img.width; }
        set {
            if (m_img != null)
            {
                m_img.width = value;
            }
        }
    }

    public int height
    {
        get { return m_img == null ? 0 : m_img.height; }
        set {
            if (m_img != null)
            {
                m_img.height = value;
            }
        }
    }

    public string spriteName
    {
        get { return m_img == null ? string.Empty : m_img.spriteName; }
        set { 
            if (m_img != null)
            {
                m_img.spriteName = value;
            }
        }
    }
}

public class GridSprites {
	public bool IsHighLight = false;
	public GridSpriteLayer layer0 = null;
	public UISprite layerFish = null;
    public UISprite layerTranspoter = null;
    public GridSpriteLayer layerIce = null;
    public UISprite layerFlash = null;
	public GridSpriteLayer layer1 = null;
	public Transform bigGrid = null;
	public Transform layerMultiColor = null;
    public bool hasFish = false;
    public GameObject portal = null;
    public GameObject portal2 = null;
    public GameObject fruitExit = null;

    /// <summary>
    /// The list is cleared only in DestoryLayers, so every SetBigGrid call appends to it.
    /// </summary>
    List<UISprite> m_bigGrids = new List<UISprite>();

    /// <summary>
    /// Each field is set to null after destruction, so a second call skips what is already gone.
    /// </summary>
    public void DestoryLayers()
    {
        if (layer0 != null)
        {
            GridSpriteLayer.Destroy(layer0);
            layer0 = null;
        }
        if (layer1 != null)
        {
            GridSpriteLayer.Destroy(layer1);
            layer1 = null;
        }
        if (bigGrid != null)
        {
            MonoBehaviour.Destroy(bigGrid.gameObject);
            bigGrid = null;
            m_bigGrids.Clear();
        }
        if (layerFlash != null)
        {
            MonoBehaviour.Destroy(layerFlash.gameObject);
            layerFlash = null;
        }
        if (layerIce != null)
        {
            GridSpriteLayer.Destroy(layerIce);
            layerIce = null;
        }
        if (portal != null)
        {
            MonoBehaviour.Destroy(portal.gameObject);
            portal = null;
        }
        if (portal2 != null)
        {
            MonoBehaviour.Destroy(portal2.gameObject);
            portal2 = null;
        }
        if (layerTranspoter != null)
        {
            MonoBehaviour.Destroy(layerTranspoter.gameObject);
            layerTranspoter = null;
        }
        if (layerFish != null)
        {
            MonoBehaviour.Destroy(layerFish.gameObject);
            layerFish = null;
        }

        if (fruitExit != null)
        {
            MonoBehaviour.Destroy(fruitExit.gameObject);
            fruitExit = null;
        }
        if (layerMultiColor != null)
        {
            MonoBehaviour.Destroy(layerMultiColor.gameObject);
            layerMultiColor = null;
        }
    }


    int m_gridHp;
    /// <summary>
    /// The root sprite is stored first, followed by gridHp minus 1 children found by name. For
    /// gridHp 3, the children are Life1 and Life2. A gridHp of 1 or less stores only the root.
    /// </summary>
    public void SetBigGrid(Transform trans, int gridHp)
    {
        bigGrid = trans;
        m_gridHp = gridHp;
        m_bigGrids.Add(trans.GetComponent<UISprite>());

        for (int i = 0; i < m_gridHp - 1; ++i)
        {
            UISprite act = trans.FindComponent<UISprite>("Life" + (i + 1));

            m_bigGrids.Add(act);
        }
    }

    public void SetBigGridDepth(int depth)
    {
        // The root sprite sits at the given depth, and every Life sprite one above it, so the Life
        // sprites draw over the root.
        for (int i = 0; i < m_bigGrids.Count; ++i)
        {
            UISprite img = m_bigGrids[i];
            if (i > 0)
            {
                img.depth = depth + 1;
            }
            else
            {
                img.depth = depth;
            }
        }
    }
}

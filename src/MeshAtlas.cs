using UnityEngine;

/// <summary>
/// A sprite drawn on a 3D mesh of the map (stage points, stars, heads, reward boards): the mesh
/// shows the atlas sprite named spriteName.
/// </summary>
public class MeshAtlas : MonoBehaviour
{
    private string m_spriteName = string.Empty;

    public string spriteName
    {
        get { return m_spriteName; }
        set { m_spriteName = value; }
    }
}

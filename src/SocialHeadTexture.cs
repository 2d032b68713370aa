using UnityEngine;

/// <summary>
/// Shows a player's head: a built-in head ("3" or "Head3") on the child sprite "HeadSprite", or an
/// uploaded picture (an address) on the child texture "HeadTexture" once it is downloaded.
/// </summary>
public class SocialHeadTexture : MonoBehaviour
{
    private string m_head;

    private UISprite HeadSprite
    {
        get { return transform.Find("HeadSprite").GetComponent<UISprite>(); }
    }

    private UITexture HeadTexture
    {
        get { return transform.Find("HeadTexture").GetComponent<UITexture>(); }
    }

    public void TryDisplayHead(string head)
    {
        if (head == null)
        {
            head = string.Empty;
        }
        if (head.StartsWith("Head"))
        {
            head = head.Substring("Head".Length);
        }
        m_head = head;
        UISprite sprite = HeadSprite;
        UITexture texture = HeadTexture;
        if (!head.Contains("http"))
        {
            texture.gameObject.SetActive(false);
            sprite.gameObject.SetActive(true);
            sprite.spriteName = "Head" + (head.Length > 0 ? head : "1");
            return;
        }
        // The built-in head stays until the picture arrives; a later call for another head wins.
        CloudLoginManager.Instance.DownLoadHead(head, picture =>
        {
            if (this == null || m_head != head)
            {
                return;
            }
            texture.mainTexture = picture;
            texture.gameObject.SetActive(true);
            sprite.gameObject.SetActive(false);
        });
    }

    public void HideImg()
    {
        m_head = null;
        HeadSprite.gameObject.SetActive(false);
        HeadTexture.gameObject.SetActive(false);
    }
}

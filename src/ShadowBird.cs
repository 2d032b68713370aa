/*
 * Clones a given object under the same parent with the same local scale and keeps handles to its
 * child sprites named Face, Cap, Body and Attachment, so the copy's parts can be changed without
 * touching the source; SetActive toggles the whole clone.
 */
using UnityEngine;

public class ShadowBird{

    public GameObject gameObject;
    public Transform transform;
    public UISprite face;
    public UISprite cap;
    public UISprite body;
    public UISprite attachment;

    public ShadowBird(GameObject obj)
    {
        gameObject = GameObject.Instantiate(obj) as GameObject;
        transform = gameObject.transform;
        transform.parent = obj.transform.parent;
        transform.localScale = obj.transform.localScale;
        
        face = UIToolkits.FindComponent<UISprite>(transform, "Face");
        cap = UIToolkits.FindComponent<UISprite>(transform,"Cap");
        body = UIToolkits.FindComponent<UISprite>(transform, "Body");
        attachment = UIToolkits.FindComponent<UISprite>(transform, "Attachment");

    }

    public void SetActive(bool b)
    {
        gameObject.SetActive(b);
    }

}

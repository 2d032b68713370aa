using UnityEngine;

public class LocalizeImageText : MonoBehaviour {
	public bool makePixelPerfect = true;

	// Use this for initialization
	void Start () 
	{
		// Sets the sprite to its native size, so that each language's image keeps its own
		// dimensions.
		if(makePixelPerfect)
		{
			var sprite = GetComponent<UISprite>();
			sprite.MakePixelPerfect();
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

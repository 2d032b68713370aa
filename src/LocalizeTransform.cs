using UnityEngine;

public class LocalizeTransform : MonoBehaviour {
	public Language language;
	public Vector3 position;

	// Use this for initialization
	void Start () 
	{
		// Other languages keep the position set in the editor.
		if(language == GameEnviroment.Instance.CurLanguage)
			transform.localPosition = position;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

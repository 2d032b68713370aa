using UnityEngine;

public class LocalizeGameObjectActive : MonoBehaviour {
	public Language language;
	// Use this for initialization
	void Start () 
	{
		// Stays active only when the language matches the current language.
		gameObject.SetActive(language == GameEnviroment.Instance.CurLanguage);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

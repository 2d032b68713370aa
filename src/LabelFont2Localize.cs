/*
 * For the Thailand language only, it adds a dark gray outline to the UILabel and moves the label 5
 * units down.
 */
using UnityEngine;

public class LabelFont2Localize : MonoBehaviour {

	void Start () {
		if (GameEnviroment.Instance.CurLanguage == Language.Thailand) {
			var label = GetComponent<UILabel> ();
			label.effectStyle = UILabel.Effect.Outline;
			label.transform.localPosition = new Vector3 (label.transform.localPosition.x, label.transform.localPosition.y - 5, label.transform.localPosition.z); 
			label.effectColor = new Color (0.28f, 0.28f, 0.28f);
		}
	}

   
}

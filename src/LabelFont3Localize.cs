/*
 * For the Thailand language only, it restyles the label: outline, font size 42, no letter spacing,
 * 8 units lower, and a white-to-gold gradient.
 */
using UnityEngine;

public class LabelFont3Localize : MonoBehaviour {
	
	void Start () {
		if(GameEnviroment.Instance.CurLanguage == Language.Thailand)
		{	
			var label = GetComponent<UILabel>();
			label.effectStyle = UILabel.Effect.Outline;
			label.fontSize = 42;
			label.spacingX = 0;
			label.transform.localPosition = new Vector3(label.transform.localPosition.x, label.transform.localPosition.y - 8, label.transform.localPosition.z);
			label.effectColor = new Color(0.2f, 0.149f, 0.07f);
			label.gradientTop = new Color(1, 1, 1);
			label.gradientBottom = new Color(0.854f, 0.66f, 0.27f);
			label.applyGradient = true;
			
		}
		
	}
	
	
}

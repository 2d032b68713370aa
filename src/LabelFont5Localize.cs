/*
 * For the Thailand language only, it sets line spacing to 12.
 */
using UnityEngine;

public class LabelFont5Localize : MonoBehaviour {
	
	void Start () {
		if(GameEnviroment.Instance.CurLanguage == Language.Thailand)
		{	
			var label = GetComponent<UILabel>();
			label.spacingY = 12;
			
		}
		
	}
	
	
}

/*
 * Fades a list of transforms when the attached UIButton is clicked. Start gives each transform a
 * 0.3 second TweenAlpha and keeps the tweens for reuse, so it must run before OnClick. Visible
 * objects fade out and back in; inactive ones only fade in. OnAlphaChangeEnd fires once per play.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ButtonClickAlphaEffect : MonoBehaviour {
	public List<Transform> ChangeTrans = new List<Transform>();
	List<TweenAlpha> m_alphas = new List<TweenAlpha>();
	UIButton m_button;
	/// <summary>
	/// Shared by every instance: OnClick plays only when the clicked button differs from the last
	/// one recorded, so a repeat click on the same button is ignored.
	/// </summary>
	public static UIButton current;

	public System.Action OnAlphaChangeEnd;

	public bool IsEnable = true;

	void Start () {
		m_button = GetComponent<UIButton>();

		foreach(Transform trans in ChangeTrans)
		{
			TweenAlpha alpha = trans.GetComponent<TweenAlpha>();
			if (alpha == null) {
				alpha = UITweener.Begin<TweenAlpha>(trans.gameObject, 0.3f);
			}
			alpha.duration = 0.3f;
			alpha.enabled = false;
			alpha.from = 1;
			alpha.to = 0;

			m_alphas.Add(alpha);
		}
	}

	public void OnClick()
	{
		if(!m_button.isEnabled || !IsEnable)
			return;
		if(current != m_button)
		{
			current = m_button;
			for(int i = 0; i < m_alphas.Count; i++)
			{
				var alpha = m_alphas[i];
				PlayEffect(alpha);
			}
		}
	}

	void PlayEffect(TweenAlpha item)
	{

		// Active objects go from 1 to 0, and their finish handler reverses the tween back to 1;
		// inactive ones only go from 0 to 1.
		if (item.gameObject.activeSelf) {
			item.direction = AnimationOrTween.Direction.Forward;
			item.ResetToBeginning ();
			item.from = 1;
			item.to = 0f;
			item.PlayForward ();
			item.enabled = true;
			item.onFinished.Clear ();
			TweenAlpha alpgh = item;
			EventDelegate.Set (alpgh.onFinished, delegate() {
				// Nulled after the first call, so when several tweens run only the first to finish
				// triggers it.
				if (OnAlphaChangeEnd != null) {
					OnAlphaChangeEnd ();
					OnAlphaChangeEnd = null;
				}

				if (alpgh.gameObject.activeSelf) {
					alpgh.PlayReverse ();
					alpgh.onFinished.Clear ();
					EventDelegate.Set (alpgh.onFinished, delegate() {
						alpgh.onFinished.Clear ();
					});
				}
			});
		}else{
			item.direction = AnimationOrTween.Direction.Forward;
			item.ResetToBeginning();
			item.from = 0;
			item.to = 1f;
			item.PlayForward();
			item.enabled = true;
			item.onFinished.Clear();
			TweenAlpha alpgh = item;
			EventDelegate.Set(alpgh.onFinished, delegate() {
				if (OnAlphaChangeEnd != null) {
					OnAlphaChangeEnd();
					OnAlphaChangeEnd = null;
				}
			});
		}
			

	}

	public void PlayAppointObj(params object[] objName)
	{
		// Arguments are matched by string against tween object names, skipping the click checks.
		// Each matched name is removed, with i-- so the shifted next name is not skipped. E.g.
		// ("A","B") with tweens A, B, C plays A and B, then stops before C.
		var objNames = objName.Select (p => p.ToString ()).ToList ();
		foreach (var trans in m_alphas) {
			for (int i = 0; i < objNames.Count; i++){
				if (trans.name == objNames[i])
				{
					PlayEffect (trans);
					objNames.RemoveAt (i);
					i--;
				}
			}
			if (objNames.Count == 0)
				break;
		}
	}
}

/*
 * Sets face and body sprite names built as "Bird" + cached index text + "_Face_" or "_Body_" + a
 * frame suffix. Two flags gate those calls: Eating decides which face setter is active, and
 * bExploded freezes the body until Reset. Start finds the child sprites, so no name can change
 * before it runs.
 */
using UnityEngine;

public class BirdAnimationEvents : MonoBehaviour {

	private string m_birdIndexStr;

	public int BirdIndex = 1;

	public bool Eating;

	//cap  头上的发卡或帽子
	UISprite m_faceSprite;
	UISprite m_bodySprite;
	UISprite m_capSprite;
	UISprite m_shadowSprite;

	public bool bExploded;

	/// <summary>
	/// Every sprite name below uses the cached m_birdIndexStr, not BirdIndex, so assigning
	/// BirdIndex directly leaves names on the old index.
	/// </summary>
	public void SetBirdIndex(int index){
		BirdIndex = index;
		m_birdIndexStr = index.ToString();
	}

	void Start () {
		m_faceSprite = UIToolkits.FindComponent<UISprite>(transform, "Face");
		m_bodySprite = UIToolkits.FindComponent<UISprite>(transform, "Body");
		m_capSprite = UIToolkits.FindComponent<UISprite>(transform, "Cap");
	}

	public void SetFaceFrame(string str)
	{
		// Ignored while Eating, so only SetFaceframeByEat can change the face during eating.
		if(Eating || m_faceSprite == null)
			return;
		m_faceSprite.spriteName = "Bird" + m_birdIndexStr + "_Face_" + str;
	}

	//修改为eating
	public void SetFaceframeByEat(string str)
	{
		if(!Eating || m_faceSprite == null)
			return;
		m_faceSprite.spriteName = "Bird" + m_birdIndexStr + "_Face_" + str;
	}

	public void SetExploded(){
		bExploded = true;
		m_bodySprite.spriteName = "Bird" + m_birdIndexStr + "_Body_Exploded";
	}

	/// <summary>
	/// Clearing both flags lets later frame calls work again; e.g. index 2 goes from
	/// "Bird2_Body_Exploded" back to "Bird2_Body_Base" with the cap shown.
	/// </summary>
	public void Reset()
	{
		Eating = false;
		bExploded = false;
		if(m_bodySprite != null){
			m_bodySprite.spriteName = "Bird" + m_birdIndexStr + "_Body_Base";
			m_faceSprite.spriteName = "Bird" + m_birdIndexStr + "_Face_Base";
			ShowCap(1);
		}
	}

	public void ResetBird(){
		if (m_bodySprite != null) {
			m_bodySprite.transform.localScale = Vector3.one;
			m_bodySprite.transform.LocalPositionY (36);
			m_faceSprite.transform.localScale = Vector3.one;
			m_faceSprite.transform.LocalPositionY (36);
		}
	}



	/// <summary>
	/// After SetExploded this does nothing until Reset, keeping the exploded body.
	/// </summary>
	public void SetBodyFrame(string str)
	{
		if(bExploded)
			return;
		m_bodySprite.spriteName = "Bird" + m_birdIndexStr + "_Body_" + str;
	}

	public void SetFaceAndBody(string str)
	{
		if(bExploded)
			return;
		m_bodySprite.spriteName = "Bird" + m_birdIndexStr + "_Body_" + str;
		m_faceSprite.spriteName = "Bird" + m_birdIndexStr + "_Face_" + str;
	}
	public void ShowCap(int show){
		// Any positive value shows the cap; zero or negative hides it.
		m_capSprite.enabled =  show>0; 
	}
}

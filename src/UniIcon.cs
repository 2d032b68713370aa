/*
 * Shows one of five sprites chosen by a "Prefix:name" string and sets that sprite's name. Every
 * assigned sprite is hidden first, so only the one matching the prefix shows and an unknown prefix
 * shows none.
 */
using UnityEngine;

public class UniIcon : MonoBehaviour {
	//string
	//prefix:
	//UISingle:xxx
	//UIBoard:xxx
	//UIBackground:xxx
	//UIRiddle:xxx
	//UIActivity:xxx
	public string iconString;
	
	public UISprite uiSingleIcon;	
	public UISprite uiBoardIcon;	
	public UISprite uiBackgroundIcon;	

    public UISprite uiRiddle;
    public UISprite uiActivity;   

	public void SetIcon(string str, bool makePixelPerfect = false)
	{
		iconString = str;
		// Null sprite fields are skipped, so an icon may wire only some of them.
		if (uiSingleIcon != null)
		{
			uiSingleIcon.gameObject.SetActive(false);
		}
		if (uiBoardIcon != null)
		{
			uiBoardIcon.gameObject.SetActive(false);
		}
		if (uiBackgroundIcon != null)
		{
			uiBackgroundIcon.gameObject.SetActive(false);
		}

        if (uiRiddle != null)
        {
            uiRiddle.gameObject.SetActive(false);
        }

        if (uiActivity != null)
        {
            uiActivity.gameObject.SetActive(false);
        }

        // Each Substring length equals its prefix including the colon, e.g. "UIBoard:star" gives
        // "star" after 8 characters; "UIBackground:" is 13 characters and "UIActivity:" is 11.
        if (uiSingleIcon != null && str.StartsWith("UISingle:"))
		{
			uiSingleIcon.gameObject.SetActive(true);
			uiSingleIcon.spriteName = str.Substring(9);

			if (makePixelPerfect)
			{
				uiSingleIcon.MakePixelPerfect();
			}
		}
		
		if (uiBoardIcon != null && str.StartsWith("UIBoard:"))
		{
			uiBoardIcon.gameObject.SetActive(true);
			uiBoardIcon.spriteName = str.Substring(8);

			if (makePixelPerfect)
			{
				uiBoardIcon.MakePixelPerfect();
			}
		}
		
		if (uiBackgroundIcon != null && str.StartsWith("UIBackground:"))
		{
			uiBackgroundIcon.gameObject.SetActive(true);
			uiBackgroundIcon.spriteName = str.Substring(13);

			if (makePixelPerfect)
			{
				uiBackgroundIcon.MakePixelPerfect();
			}
		}

        if (uiRiddle != null && str.StartsWith("UIRiddle:"))
        {
            uiRiddle.gameObject.SetActive(true);
            uiRiddle.spriteName = str.Substring(9);

            if (makePixelPerfect)
            {
                uiRiddle.MakePixelPerfect();
            }
        }

        if (uiActivity != null && str.StartsWith("UIActivity:"))
        {
            uiActivity.gameObject.SetActive(true);
            uiActivity.spriteName = str.Substring(11);

            if (makePixelPerfect)
            {
                uiActivity.MakePixelPerfect();
            }
        }
    }
}

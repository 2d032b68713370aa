/*
 * A popup plays a combo celebration: ShowBlooming picks one of three child images and a matching
 * sound by combo count, then shows the window on the game camera.
 */
using UnityEngine;

public class UIBloomingTime : UIWindow
{
    public UIBloomingTime()
    {

    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }
    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();
    }
    public void ShowBlooming(int combcount)
    {
        // The three ranges never overlap, so exactly one image stays active. A count of 5 plays
        // "Good", 7 plays "Excellent" and 9 plays "Birzzle".
        if (combcount < 6)
        {
            AudioController.Play("Good");
            GetChildComponent<UnityEngine.Transform>("Excellent4").gameObject.SetActive(true);
            GetChildComponent<UnityEngine.Transform>("Excellent6").gameObject.SetActive(false);
            GetChildComponent<UnityEngine.Transform>("Excellent8").gameObject.SetActive(false);
        }
        if (combcount >= 6 && combcount < 8)
        {
            AudioController.Play("Excellent");
            GetChildComponent<UnityEngine.Transform>("Excellent4").gameObject.SetActive(false);
            GetChildComponent<UnityEngine.Transform>("Excellent6").gameObject.SetActive(true);
            GetChildComponent<UnityEngine.Transform>("Excellent8").gameObject.SetActive(false);
        }
        if (combcount >= 8)
        {
            AudioController.Play("Birzzle");
            GetChildComponent<UnityEngine.Transform>("Excellent4").gameObject.SetActive(false);
            GetChildComponent<UnityEngine.Transform>("Excellent6").gameObject.SetActive(false);
            GetChildComponent<UnityEngine.Transform>("Excellent8").gameObject.SetActive(true);
        }
        ShowWindow();
    }
}

using UnityEngine;
public class UIChangeHead : UIWindow
{
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("TakePhotoBtn", OnTakePhoto);
        AddChildComponentMouseClick("SelectBtn", OnSelect);
        AddChildComponentMouseClick("CancleBtn", () => { HideWindow(); });
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    //选择文件目录
    private void OnSelect()
    {
#if UNITY_ANDROID
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.birdmatch.LocalHead");// 获取 NativePlugin
        jc.CallStatic("SelectLocalHead");
#endif
    }

    //调用摄像头
    private void OnTakePhoto()
    {
#if UNITY_ANDROID
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.birdmatch.LocalHead");// 获取 NativePlugin
        jc.CallStatic("TakePhotoLocalHead");
#endif
    }

    public void UploadLocalImage(byte[] data)
    {
        HideWindow();

        if (CloudLoginManager.Instance == null)
        {
            return;
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:UploadHeadImage");
        }
        CloudLoginManager.Instance.UploadHeadImage(data, () =>
        {
            if (UIWindowManager.Singleton.IsVisible<UIUserInfo>())
            {
                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().RefreshHead();
            }

            CloudLoginManager.Instance.UploadUserData();
        });
    }
}

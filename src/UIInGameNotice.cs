using UnityEngine;

/// <summary>
/// Short notices over the screen, shown by InGameNoticeManager and hidden by it after a while: an
/// achievement that can be collected, a finished mission, or a line of text (on a board of its own
/// on the map). It is drawn over every window shown before it.
/// </summary>
[UIWindow(UIWindowType.POPUP, "UIInGameNotice", UIUIInitMode.InitOnUse, UIUIMemoryMode.Reserve, UIWindowStackMode.Stack)]
public class UIInGameNotice : UIWindow
{
    private Transform m_archivementBoard;
    private Transform m_missionBoard;
    private Transform m_noticeBoard;
    private Transform m_mapNoticeBoard;

    public override void OnCreate()
    {
        base.OnCreate();
        m_archivementBoard = GetChildComponent<Transform>("ArchivementBoard");
        m_missionBoard = GetChildComponent<Transform>("MissionBoard");
        m_noticeBoard = GetChildComponent<Transform>("NoticeBoard");
        m_mapNoticeBoard = GetChildComponent<Transform>("MapNoticeBoard");
    }

    /// <summary>
    /// The achievement data reached a reward: its picture and the target it reached.
    /// </summary>
    public void PopArchivement(ArchivementData data)
    {
        ShowBoard(m_archivementBoard);
        m_archivementBoard.FindComponent<UISprite>("ArchivementIcon").spriteName = data.targetImg;
        m_archivementBoard.FindComponent<UILabel>("ArchivementText").text =
            string.Format(Localization.Get("Archivement" + (int)data.id), data.targets[data.currentProgress]);
    }

    /// <summary>
    /// The current mission is finished.
    /// </summary>
    public void PopMission()
    {
        ShowBoard(m_missionBoard);
        m_missionBoard.FindComponent<UILabel>("MissionText").text = Localization.Get("TxtMissionFinishedTitle");
    }

    /// <summary>
    /// A line of text over a stage or a popup.
    /// </summary>
    public void PopNotice(string text)
    {
        ShowBoard(m_noticeBoard);
        m_noticeBoard.FindComponent<UILabel>("NoticeText").text = text;
    }

    /// <summary>
    /// A line of text over the map.
    /// </summary>
    public void PopNoticeInMap(string text)
    {
        ShowBoard(m_mapNoticeBoard);
        m_mapNoticeBoard.FindComponent<UILabel>("NoticeText").text = text;
    }

    private void ShowBoard(Transform board)
    {
        m_archivementBoard.gameObject.SetActive(board == m_archivementBoard);
        m_missionBoard.gameObject.SetActive(board == m_missionBoard);
        m_noticeBoard.gameObject.SetActive(board == m_noticeBoard);
        m_mapNoticeBoard.gameObject.SetActive(board == m_mapNoticeBoard);
        ShowWindow();
    }
}

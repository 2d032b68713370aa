/*
 * Shows a profile window for either the local player or another user. ShowDetailsByUserId pushes
 * the window and stores m_currendUserId; an empty id means the local player's own profile. That id
 * decides several things: whether pet cards open the pet list, whether the like (sentiment) button
 * works, and whether OnUpdate refreshes stats after login. The pet list comes from a
 * comma-separated "id,level,id,level" string. RefreshPetList lays it out as a two-row grid of
 * cards cloned from the template PetCard1 through the lazy pool in GetPetItem.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UIUserInfo : UIWindowDelayShow {

    private const int LINE_COUNT = 4;

    private UILabel m_lableName;
    private SocialHeadTexture m_myhead;
    private Transform[] m_petItems;
    private TweenScale m_headScale;
    /// <summary>
    /// Head-choice buttons. SelectHead uses the clicked button's position in this array to build
    /// the stored head number.
    /// </summary>
    private UIButton[] m_heads = new UIButton[6];
    /// <summary>
    /// An empty string means the own profile is shown; a non-empty value is the other user being
    /// viewed.
    /// </summary>
    private string m_currendUserId;
    private Transform m_petcard;
    private List<PetData> m_petListShow = new List<PetData>();
    private UIButton m_sentimentBtn;
    private UIButton m_editNameBtn;
    private UIButton m_changeHeadBtn;
    private UIScrollView m_scrollview;
    private UILabel m_petListTitleTxt;
    private UILabel m_sentimentTxt;
    private UILabel m_petHintTxt;
    private UILabel m_userId;
    /// <summary>
    /// Set by OnUpdate the first time cloud login is seen as successful while the own profile is
    /// shown. The shown code never resets it, so that refresh happens once.
    /// </summary>
    private bool m_hasSyncPetPoint;

    public override void OnCreate()
    {
        base.OnCreate();
        _OnCreate();
        // The initial pet list is built from the locally stored "Pets" string before any user has
        // been chosen.
        RefreshPetList(DB.GetString("Pets"), LocalUser.Current.FinishedStageCount);
    }

    protected void _OnCreate()
    {
        m_lableName = GetChildComponent<UILabel>("LabelName");
        m_myhead = GetChildComponent<SocialHeadTexture>("MapHead");
        m_headScale = GetChildComponent<TweenScale>("HeadBoard");
        m_sentimentBtn = GetChildComponent<UIButton>("SentimentBtn");
        m_scrollview = GetChildComponent<UIScrollView>("ListPet");
        m_editNameBtn = GetChildComponent<UIButton>("EditNameBtn");
        m_petListTitleTxt = GetChildComponent<UILabel>("PetListTitleTxt");
        m_sentimentTxt = GetChildComponent<UILabel>("SentimentTxt");
        m_petHintTxt = GetChildComponent<UILabel>("PetHintTx");
        m_changeHeadBtn = GetChildComponent<UIButton>("UploadHeadImgBtn");
        m_userId = GetChildComponent<UILabel>("UserId");

        SetShowEffect(mUIObject.transform.FindChild("Main"));
        AddChildComponentMouseClick("CancelBtn", OnBack);
        AddChildComponentMouseClick("SentimentBtn", () =>
        {
            // On the own profile there is no target user, so the like click is ignored.
            if (string.IsNullOrEmpty(m_currendUserId))
                return;
            // The target's record is fetched, its Sentiment is incremented in memory, and then it
            // is saved back.
            CloudStore.Instance.GetOtherUserInfo(m_currendUserId, true, (userdata) =>
            {
                HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, m_sentimentBtn.transform,2);
                userdata.PublicData.Sentiment += 1;
                userdata.PublicData.Save((obj, error) =>
                {
                    // The local total, the upload and the achievement refresh run only once the
                    // save callback fires, not right after the click.
                    LocalUser.Current.GameStatistics.TotalSentiment += 1;
                    CloudLoginManager.Instance.UploadUserData();
                    ArchivementManager.Instance.RefreshArchivement();
                });
                // ShowOtherUserDetials asks LocalUser.Current.CanSentiment for this id, so the
                // record stored here feeds whether the button appears next time.
                LocalUser.Current.SaveSentimentRecord(m_currendUserId); 
                // Back stays disabled during the praise animation. It is turned on again 2 seconds
                // after PraiseUser's completion callback, together with hiding all HUD items.
                GetChildComponent<UIButton>("CancelBtn").isEnabled = false;
                m_sentimentBtn.gameObject.SetActive(false);
                HudManager.Instance.PraiseUser(m_currendUserId, m_sentimentBtn, () =>
                {
                    Timer.AddDelayFunc(2f, () =>
                        {
                            HudManager.Instance.HideAllItem(false);
                            GetChildComponent<UIButton>("CancelBtn").isEnabled = true;
                        });
                });
                // The label shows the incremented count at once, without waiting for the save to
                // finish.
                SetSentimentNum(userdata.PublicData.Sentiment);
            });
        });
        AddChildComponentMouseClick("EditNameBtn", OnEditNameClick);
        AddChildComponentMouseClick("UploadHeadImgBtn", OnChangeHead); 

        m_petcard = GetChildComponent<Transform>("PetCard1");
        // A pool of 20 card slots. Slot 0 is the template card itself; the other slots are cloned
        // on demand by GetPetItem.
        m_petItems = new Transform[20];
        m_petItems[0] = m_petcard;

        var friendsContent = GetChildComponent<Transform>("FriendItem");
        var likeContent = GetChildComponent<Transform>("Like");
        var reputationContent = GetChildComponent<Transform>("ReputationItem");
        var petsoonContent = GetChildComponent<Transform>("PetCommingSoon");
        var petbottom = GetChildComponent<Transform>("PetBottom");

        // In offline mode the social sections (friends, likes, user id, reputation, bottom bar)
        // are hidden.
        friendsContent.gameObject.SetActive(!GameEnviroment.Instance.OffLineMode);
        likeContent.gameObject.SetActive(!GameEnviroment.Instance.OffLineMode);
        m_userId.gameObject.SetActive(!GameEnviroment.Instance.OffLineMode);
        reputationContent.gameObject.SetActive(!GameEnviroment.Instance.OffLineMode);
        petsoonContent.gameObject.SetActive(false);
        petbottom.gameObject.SetActive(!GameEnviroment.Instance.OffLineMode);
    }

    void OnEditNameClick()
    {
        AudioController.Play("Button");
        var window = UIWindowManager.Singleton.GetUIWindow<UIChangeName>();
        // Tells the change-name window that it was opened from this profile.
        window.EntryUI = UIChangeName.Entry.UserInfo;
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChangeName>());
    }

    public void ChangeToPet(PetData pet)
    {
        var window = UIWindowManager.Singleton.GetUIWindow<UIPetList>();
        window.SetCurrentPet(pet);
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(window);
    }

    public void OnBack()
    {
        // If the head-change window is open, Back closes only that window; otherwise it closes
        // this popup.
        if (UIWindowManager.Singleton.IsVisible<UIChangeHead>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIChangeHead>().HideWindow();
        }
        else
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        }
    }

    /// <summary>
    /// Returns the pooled card for a slot. On first use it clones the template under the same
    /// parent with the same scale and position, and names it from the 1-based index (index 3 gives
    /// "Pet4"). The caller then moves the card into its grid cell.
    /// </summary>
    private Transform GetPetItem(int index)
    {
        if ((index >= 0 && index < m_petItems.Count()) || index < 8)
        {
            if (m_petItems[index] == null)
            {
                var petItem = Instantiate(m_petcard.gameObject) as GameObject;
                petItem.transform.parent = m_petcard.transform.parent;
                petItem.transform.localScale = m_petcard.transform.localScale;
                petItem.transform.localPosition = m_petcard.transform.localPosition;
                petItem.name = "Pet" + (index + 1);
                // A placeholder sprite, replaced by RefreshPetList when the slot holds a pet.
                petItem.GetComponent<UIButton>().normalSprite = "BlockNone";
                m_petItems[index] = petItem.transform;
            }
            return m_petItems[index];
        }
        return null;
    }

    /// <summary>
    /// Parses the pet string into parallel id and level lists, shows one card per pet, pads to 8
    /// cards and hides any leftover pooled cards. For example, "3,5,7,2" gives ids [3,7], levels
    /// ["5","2"] and length 2.
    /// </summary>
    private void RefreshPetList(string petString,int finishedStageCount)
    {
        m_scrollview.ResetPosition();
        int length = 0;
        List<string> petlevel = new List<string>();
        List<PetEnum> petIDList = new List<PetEnum>();
        if (!string.IsNullOrEmpty(petString))
        {
            // Empty entries are dropped before pairing, so ids and levels are paired by their
            // position among the non-empty entries only.
            var petItems = petString.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < petItems.Length; i++)
            {
                // Entries at even positions (0, 2, …) are pet ids and entries at odd positions are
                // their levels.
                if ((i + 1) % 2 == 0)
                {
                    petlevel.Add(petItems[i]);
                }
                else
                {
                    petIDList.Add((PetEnum)petItems[i].ToInt());
                }
            }
            length = petIDList.Count;
        }
        for (int i = 0; i < length; i++)
        {
            var petItem = GetPetItem(i).gameObject;
            petItem.SetActive(true);
            var levelTxt = UIToolkits.FindComponent<UILabel>(petItem.transform, "LevelTxt");
            // Cards fill columns top to bottom, two rows 120 units apart and columns 110 apart.
            // For i = 5: y = template y − 120 (5 % 2 = 1), and x = template x + 220 (5 / 2 = 2).
            petItem.transform.LocalPositionY( m_petcard.transform.localPosition.y - (i % 2 * 120));
            petItem.transform.LocalPositionX(m_petcard.transform.localPosition.x + (i / 2 * (110)));          
            if (length < i + 1)
            {
                petItem.SetActive(false);
            }
            else
            {
                var petid = petIDList[i];
                var petdata = PetManager.Singleton.GetPetData(petid);
                var uibutton = petItem.GetComponent<UIButton>();
                uibutton.pixelSnap = false;
                // The card sprite name is "Block" followed by the numeric pet id.
                uibutton.normalSprite = "Block" + petid.ToInt();
                levelTxt.transform.parent.gameObject.SetActive(true);
                levelTxt.text = string.Format(Localization.Get("PetLevel"), petlevel[i]);

                // Choosing a pet works only on the own profile; on another user's profile the
                // click does nothing.
                UIToolkits.AddChildComponentMouseClick(petItem.gameObject, () =>
                {
                    if (string.IsNullOrEmpty(m_currendUserId))
                    {
                        AudioController.Play("ChoosePet");
                        ChangeToPet(petdata);
                    }
                });
            }
        }
        // Pads the grid with empty cards up to 8 slots (four columns), at the same grid positions
        // and with the level badge hidden. With length 2, slots 2 to 7 become empty cards.
        for (int i = length; i < 8; i++)
        {
            var ubtn = GetPetItem(i).GetComponent<UIButton>();
            ubtn.gameObject.SetActive(true);
            ubtn.normalSprite = "None";
            ubtn.transform.LocalPositionY(m_petcard.transform.localPosition.y - (i % 2 * 120));
            ubtn.transform.LocalPositionX(m_petcard.transform.localPosition.x + (i / 2 * (110)));
            ubtn.transform.FindChild("PetLevel").gameObject.SetActive(false);

        }
        // Hides pooled cards left over from an earlier, longer list, starting after whichever is
        // larger: the pet count or the 8 padded slots.
        for (int i = Mathf.Max(length, 8); i < m_petItems.Length; i++)
        {
            if (m_petItems[i] != null)
                m_petItems[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows only BodyImg{petID} among the 13 body sprites and resets each sprite to its matching
    /// "BlockBig" name. A pet id outside 0–12 hides all of them.
    /// </summary>
    void ChangeBodyImg(PetEnum petID)
    {
        var index = (int)petID;
        for (int i = 0; i < 13; i++)
        {
            var body = GetChildComponent<UISprite>("BodyImg" + i);
            body.spriteName = "BlockBig" + i;
            if (i == index)
            {
                body.gameObject.SetActive(true);
            }
            else
            {
                body.gameObject.SetActive(false);
            }

        }
    }

    void SelectHead()
    {
        for (int i = 0; i < m_heads.Length; i++)
        {
            m_heads[i].isEnabled = true;
        }

        // The head number is the clicked button's index plus 1, stored as a string. A click from a
        // button not in m_heads gives IndexOf −1 and so "0".
        var index = System.Array.IndexOf(m_heads, UIButton.current);
        LocalUser.Current.LocalHead = (index + 1).ToString();

        m_headScale.gameObject.SetActive(true);
        m_headScale.PlayReverse();
        // EventDelegate.Set replaces any earlier onFinished handlers, so repeated selections do
        // not stack hide callbacks.
        EventDelegate.Set(m_headScale.onFinished, () =>
        {
            m_headScale.gameObject.SetActive(false);
        });
        ShowMyDetials();
    }

    /// <summary>
    /// Pushes this window as a sub-window first. An empty id or the logged-in user's own id shows
    /// the own profile. Any other id hides head changing, shows 0 likes as a placeholder and shows
    /// a loading state until the cloud fetch returns.
    /// </summary>
    public void ShowDetailsByUserId(string userid = "", string userName = "", string headUrl = "")
    {
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);
        m_currendUserId = userid;
        m_sentimentBtn.gameObject.SetActive(false);
        if (string.IsNullOrEmpty(userid))
        {
            m_currendUserId = string.Empty;
            ShowMyDetials();
        }
        else
        {
            HudManager.Instance.SetShowItem(false, false, false, true, false, false, false);
            if (userid == CloudLoginManager.Instance.CurrentUser.UserId)
            {
                m_currendUserId = string.Empty;
                ShowMyDetials();
            }
            else
            {
                m_changeHeadBtn.gameObject.SetActive(false);
                SetSentimentNum(0);
                WindowHelper.LoadingData(this, true);
                CloudStore.Instance.GetOtherUserInfo(userid, false, (userdata) =>
                {
                    ShowOtherUserDetials(userdata);
                    WindowHelper.LoadingData(this, false);
                });
            }
        }
    }

    /// <summary>
    /// Refreshes the own profile before the base show when no other user is targeted. For another
    /// user, the data comes from the fetch callback in ShowDetailsByUserId instead.
    /// </summary>
    public override void OnShow()
    {
        if (string.IsNullOrEmpty(m_currendUserId))
        {
            ShowMyDetials();
        }
        base.OnShow();
        m_editNameBtn.gameObject.SetActive(false);
        if (SocialLoginManager.Instance.HasLogined())
        {
            m_editNameBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the own profile: stats, the pet list from the local DB, the own-pets title and hint.
    /// Head changing is offered only when online.
    /// </summary>
    protected virtual void ShowMyDetials()
    {
        _ShowMyDetials();
        RefreshPetList(DB.GetString("Pets"), LocalUser.Current.FinishedStageCount);

        m_petListTitleTxt.text = Localization.Get("MyDetailsPetTitle");
        m_petHintTxt.gameObject.SetActive(true);
        m_changeHeadBtn.gameObject.SetActive(!GameEnviroment.Instance.OffLineMode);
    }

    protected void _ShowMyDetials()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:DetailMeEnter");
        }
        if (!string.IsNullOrEmpty(LocalUser.Current.DisplayName))
        {
            m_lableName.text = LocalUser.Current.DisplayName;            
        }
        else
            m_lableName.text = "用户";
        m_userId.text = DB.GetString("UserShortId");
        // The level shows 1 when the available stage count is zero or negative.
        GetChildComponent<UILabel>("LevelTxt").text = LocalUser.Current.StageAvailableCount <= 0 ? "1" : LocalUser.Current.StageAvailableCount.ToString();
        GetChildComponent<UILabel>("StarTxt").text = LocalUser.Current.StageStars.Sum().ToString();
        GetChildComponent<UILabel>("ReputationTxt").text = LocalUser.Current.Reputation.ToString();
        GetChildComponent<UILabel>("FriendPointTxt").text = LocalUser.Current.PetPoint.ToString();
        SetSentimentNum(LocalUser.Current.Sentiment);
        m_myhead.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr());

        // Pet cards that are currently active are re-enabled so they can be clicked on the own
        // profile.
        for (int i = 0; i < m_petItems.Count(); i++)
        {
            if (m_petItems[i] != null && m_petItems[i].gameObject.activeSelf)
            {
                m_petItems[i].GetComponent<UIButton>().pixelSnap = false;
                m_petItems[i].GetComponent<UIButton>().isEnabled = true;
            }
        }
        m_editNameBtn.gameObject.SetActive(false);
        if (SocialLoginManager.Instance.HasLogined())
        {
            m_editNameBtn.gameObject.SetActive(false);
        }
        m_sentimentBtn.gameObject.SetActive(false);
    }

    void ShowOtherUserDetials(CloudGameUser data)
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:DetailOtherEnter");
        }
        // The like button appears only if LocalUser allows liking this user id.
        m_sentimentBtn.gameObject.SetActive(LocalUser.Current.CanSentiment(data.UserId));

        m_editNameBtn.gameObject.SetActive(false);
        m_lableName.text = data.DisplayName;
        m_userId.text = data.NumberId.ToString();
        GetChildComponent<UILabel>("LevelTxt").text = data.AvailabeStage <= 0 ? "1" : data.AvailabeStage.ToString();
        GetChildComponent<UILabel>("StarTxt").text = data.Stars.Sum().ToString();
        GetChildComponent<UILabel>("ReputationTxt").text = data.ChallengeReputation.ToString();
        GetChildComponent<UILabel>("FriendPointTxt").text = data.ChallengeFriendPoint.ToString();
        SetSentimentNum(data.Sentiment);
        // When the user's finished-stage count is zero or less, the available-stage count is
        // passed instead.
        RefreshPetList(data.Pets, data.FinishedStageCount <= 0 ? data.AvailabeStage : data.FinishedStageCount);
        m_myhead.TryDisplayHead(data.HeadUrl);
        m_petListTitleTxt.text = Localization.Get("OtherDetailsPetTitle");
        m_petHintTxt.gameObject.SetActive(false);
    }

    /// <summary>
    /// Once cloud login succeeds while the own profile is shown, reputation, pet points and likes
    /// are reloaded from LocalUser a single time, guarded by m_hasSyncPetPoint.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();
        bool isLoginForChangeName = false;
        if(CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess
            && !isLoginForChangeName
            && string.IsNullOrEmpty(m_currendUserId)
            && !m_hasSyncPetPoint)
        {
            m_hasSyncPetPoint = true;
            GetChildComponent<UILabel>("ReputationTxt").text = LocalUser.Current.Reputation.ToString();
            GetChildComponent<UILabel>("FriendPointTxt").text = LocalUser.Current.PetPoint.ToString();
            SetSentimentNum(LocalUser.Current.Sentiment);
        }
    }

    void SetSentimentNum(int num)
    {
        m_sentimentTxt.text = string.Format(Localization.Get("SentimentNum"), num);
    }

    void OnChangeHead()
    {
        // Changing the head needs a successful cloud login; otherwise the click is ignored. The
        // banner ad is hidden before the head window opens.
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
            return;        

        GlobalVars.Ads.HideBanner();
        UIWindowManager.Singleton.GetUIWindow<UIChangeHead>().ShowWindow();
    }

    /// <summary>
    /// Reloads the head image from the current cloud user's head string.
    /// </summary>
    public void RefreshHead()
    {
        m_myhead.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr());
    }
}

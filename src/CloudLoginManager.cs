using System;
using System.Collections.Generic;
using GameServer;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>Where the sign-in to the game's server is.</summary>
public enum KiiLoginState
{
    NotLogin,
    Logining,
    LoginSuccess,
    LoginFailed,
    /// <summary>The game runs without its server (GameEnviroment.OffLineMode).</summary>
    OffLine,
}

/// <summary>
/// Signs the player in to the game's server with this device's id (or the token of the last
/// sign-in), holds the signed-in account (CurrentUser) and uploads the player's data to it.
/// In offline mode CurrentUser is a guest account built from the local data only. An account is
/// Default (online) or Guest (offline) until the player chooses a name, then Named.
/// </summary>
public class CloudLoginManager
{
    private const string DeviceIdKey = "DeviceId";
    private const string ConfigContentKey = "DownloadedConfigContent";
    private const string ConfigVersionKey = "DownloadedConfigVersion";
    /// <summary>Saved value holding the day the heart counters belong to.</summary>
    private const string HeartDayKey = "FriendHeartDay";
    /// <summary>DB key of the account kind once the player chose a name on this device.</summary>
    private const string UserTypeKey = "UserType";

    private KiiLoginState m_loginState = KiiLoginState.NotLogin;
    private CloudGameUser m_currentUser = new CloudGameUser { UserType = UserType.Guest };
    private Dictionary<string, string> m_config = new Dictionary<string, string>();
    private readonly Dictionary<string, Texture2D> m_heads = new Dictionary<string, Texture2D>();

    public CloudLoginManager()
    {
        Instance = this;
        if (CloudInitializing.Instance == null)
        {
            new CloudInitializing(CloudServerType.LandeTro);
        }
    }

    public static CloudLoginManager Instance { get; private set; }

    /// <summary>Whether the player is signed in to the server right now.</summary>
    public static bool IsOnline
    {
        get { return Instance != null && Instance.m_loginState == KiiLoginState.LoginSuccess; }
    }

    public KiiLoginState CurrLoginState
    {
        get { return m_loginState; }
    }

    public CloudGameUser CurrentUser
    {
        get { return m_currentUser; }
    }

    public Action<KiiLoginState> OnLoginStateChange { get; set; }

    /// <summary>Raised when the player's own head picture arrived or was changed.</summary>
    public Action OnDownloadHead { get; set; }

    /// <summary>The player's uploaded head picture; null while the player uses a built-in head.</summary>
    public Texture2D MyHeadImg { get; private set; }

    /// <summary>Gives this device an id of its own the first time (the account is found by it).</summary>
    public static void SetupDeviceId()
    {
        if (string.IsNullOrEmpty(DB.GetString(DeviceIdKey)))
        {
            DB.SetString(DeviceIdKey, Guid.NewGuid().ToString("N"));
        }
    }

    private void SetLoginState(KiiLoginState state)
    {
        m_loginState = state;
        if (OnLoginStateChange != null)
        {
            OnLoginStateChange(state);
        }
    }

    /// <summary>
    /// Signs in on a later frame: the server's progress is merged into the local data, friends,
    /// messages, rooms and notices are loaded, then the local data is uploaded.
    /// </summary>
    public void AutoLogin()
    {
        if (m_loginState == KiiLoginState.Logining)
        {
            return;
        }
        SetLoginState(KiiLoginState.Logining);
        string deviceId = DB.GetString(DeviceIdKey);
        string token = CloudInitializing.Instance.Token;
        CloudStore.Send(() =>
        {
            ServerUser record = Server.Login(deviceId, token);
            if (record == null)
            {
                Debug.LogWarning("[Cloud] sign-in failed: this device has no id");
                SetLoginState(KiiLoginState.LoginFailed);
                return;
            }
            CloudInitializing.Instance.Token = record.Token;
            DB.SetString("UserShortId", record.NumberId.ToString());

            CloudGameUser user = new CloudGameUser();
            user.ReadFrom(record);
            if (user.UserType == UserType.Default && DB.HasKey(UserTypeKey))
            {
                // The player chose a name on this device before the account knew it.
                user.UserType = (UserType)DB.GetInt(UserTypeKey);
            }
            int today = GlobalVars.ServerTime.Year * 1000 + GlobalVars.ServerTime.DayOfYear;
            if (user[HeartDayKey] != today)
            {
                user.FriendHeart = 0;
                user.SendFriendHeart = 0;
                user[HeartDayKey] = today;
            }
            m_currentUser = user;

            if (CloudSyncManager.Instance != null && CloudSyncManager.Instance.ReadCloudData(user) && MapController.Instance != null)
            {
                MapController.Instance.RefreshMapStages();
            }
            LocalUser.Current.Sentiment = user.Sentiment;
            DB.SetInt("Sentiment", user.Sentiment);
            CloudStore.Instance.LoadUserDatas();
            DownloadConfig();
            SetLoginState(KiiLoginState.LoginSuccess);
            UploadUserData();

            if (user.HeadUrl.Contains("http"))
            {
                DownLoadHead(user.HeadUrl, texture =>
                {
                    MyHeadImg = texture as Texture2D;
                    if (OnDownloadHead != null)
                    {
                        OnDownloadHead();
                    }
                });
            }
        });
    }

    /// <summary>Signs in again after a failure; in offline mode the game stays offline.</summary>
    public void RetryAutoLogin()
    {
        if (GameEnviroment.Instance != null && GameEnviroment.Instance.OffLineMode)
        {
            OffLineMode();
            return;
        }
        if (m_loginState != KiiLoginState.Logining && m_loginState != KiiLoginState.LoginSuccess)
        {
            AutoLogin();
        }
    }

    /// <summary>Runs without the server: the player is a guest account made from the local data.</summary>
    public void OffLineMode()
    {
        SetupDeviceId();
        CloudGameUser user = new CloudGameUser { UserId = DB.GetString(DeviceIdKey) };
        user.UserType = DB.HasKey(UserTypeKey) ? (UserType)DB.GetInt(UserTypeKey) : UserType.Guest;
        int numberId;
        if (int.TryParse(DB.GetString("UserShortId"), out numberId))
        {
            user.NumberId = numberId;
        }
        if (LocalUser.Current != null)
        {
            user.CopyLocalProgress();
        }
        m_currentUser = user;
        SetLoginState(KiiLoginState.OffLine);
    }

    /// <summary>
    /// Uploads name, head, progress, saved values and stage scores on a later frame. Without a
    /// sign-in nothing can be uploaded and failed runs (offline, the guest account still takes the
    /// local data).
    /// </summary>
    public void UploadUserData(Action success = null, Action failed = null)
    {
        CloudGameUser user = m_currentUser;
        if (!IsOnline)
        {
            if (m_loginState == KiiLoginState.OffLine && LocalUser.Current != null)
            {
                user.CopyLocalProgress();
            }
            if (failed != null)
            {
                CloudStore.Send(failed);
            }
            return;
        }
        user.CopyLocalProgress();
        if (CloudSyncManager.Instance != null)
        {
            CloudSyncManager.Instance.WriteLocalData(user);
        }
        LocalUser local = LocalUser.Current;
        int[] scores = Copy(local.StageScores);
        int[] stars = Copy(local.StageStars);
        int[] riddleScores = Copy(local.RiddleScores);
        int[] riddleStars = Copy(local.RiddleStars);
        CloudStore.Send(() =>
        {
            ServerUser record = Server.GetUser(user.UserId);
            if (!IsOnline || record == null)
            {
                if (failed != null)
                {
                    failed();
                }
                return;
            }
            user.WriteTo(record);
            UploadLevelScores(user.UserId, string.Empty, scores, stars);
            UploadLevelScores(user.UserId, "Riddle", riddleScores, riddleStars);
            if (success != null)
            {
                success();
            }
        });
    }

    private static int[] Copy(int[] values)
    {
        return values == null ? new int[0] : (int[])values.Clone();
    }

    private static void UploadLevelScores(string userId, string prefix, int[] scores, int[] stars)
    {
        for (int i = 0; i < scores.Length; i++)
        {
            if (scores[i] > 0)
            {
                Server.SetLevelScore(CloudStore.LevelTable(prefix, i + 1), userId, scores[i], i < stars.Length ? stars[i] : 0);
            }
        }
    }

    /// <summary>Reloads the player's likes, friends and messages from the server (friend requests may have changed them).</summary>
    public void RefreshMyPublicData()
    {
        if (!IsOnline)
        {
            return;
        }
        CloudStore.Send(() =>
        {
            ServerUser record = Server.GetUser(m_currentUser.UserId);
            if (!IsOnline || record == null)
            {
                return;
            }
            m_currentUser.PublicData.Sentiment = record.Sentiment;
            LocalUser.Current.Sentiment = record.Sentiment;
            DB.SetInt("Sentiment", record.Sentiment);
            CloudStore.Instance.LoadFriends();
            CloudStore.Instance.LoadMessages();
        });
    }

    /// <summary>Fetches new friend suggestions (they follow the player's stage).</summary>
    public void RefreshFriendsNomination()
    {
        if (IsOnline)
        {
            CloudStore.Instance.LoadNominations(null, null);
        }
    }

    /// <summary>Takes a built-in head ("3"); false when it is the one in use.</summary>
    public bool ChangeHead(string head)
    {
        if (string.IsNullOrEmpty(head) || head == m_currentUser.HeadUrl)
        {
            return false;
        }
        m_currentUser.HeadUrl = head;
        MyHeadImg = null;
        if (OnDownloadHead != null)
        {
            OnDownloadHead();
        }
        return true;
    }

    /// <summary>Takes a new player name (here and in the local data); false when empty or unchanged.</summary>
    public bool ChangeName(string name)
    {
        if (string.IsNullOrEmpty(name) || name == m_currentUser.DisplayName)
        {
            return false;
        }
        m_currentUser.DisplayName = name;
        m_currentUser.UserType = UserType.Named;
        DB.SetInt(UserTypeKey, (int)UserType.Named);
        LocalUser.Current.DisplayName = name;
        DB.SetString("DisplayName", name);
        return true;
    }

    /// <summary>The player's head as heads are shown: the uploaded picture's address, else the built-in head number.</summary>
    public string GetUserHeadStr()
    {
        if (m_currentUser.HeadUrl.Contains("http"))
        {
            return m_currentUser.HeadUrl;
        }
        return LocalUser.Current.LocalHead;
    }

    /// <summary>Fetches an uploaded head picture; callback runs on a later frame (not at all when the server has none).</summary>
    public void DownLoadHead(string url, Action<Texture> callback)
    {
        Texture2D cached;
        if (m_heads.TryGetValue(url, out cached))
        {
            CloudStore.Send(() => callback(cached));
            return;
        }
        CloudStore.Send(() =>
        {
            byte[] data = Server.GetHeadImage(url);
            if (data == null)
            {
                Debug.LogWarning("[Cloud] no head picture at " + url);
                return;
            }
            Texture2D texture = MakeTexture(data);
            m_heads[url] = texture;
            callback(texture);
        });
    }

    /// <summary>Uploads a picture as the player's head; callback runs once the server has it.</summary>
    public void UploadHeadImage(byte[] data, Action callback)
    {
        if (!IsOnline || data == null)
        {
            Debug.LogWarning("[Cloud] head picture not uploaded: not signed in");
            return;
        }
        string userId = m_currentUser.UserId;
        CloudStore.Send(() =>
        {
            string url = Server.PutHeadImage(userId, data);
            Texture2D texture = MakeTexture(data);
            m_heads[url] = texture;
            m_currentUser.HeadUrl = url;
            MyHeadImg = texture;
            if (OnDownloadHead != null)
            {
                OnDownloadHead();
            }
            if (callback != null)
            {
                callback();
            }
        });
    }

    private static Texture2D MakeTexture(byte[] data)
    {
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(data);
        return texture;
    }

    /// <summary>Loads the texts downloaded from the server earlier (DB), used in place of shipped ones.</summary>
    public void LoadDownloadConfig()
    {
        m_config = new Dictionary<string, string>();
        string content = DB.GetString(ConfigContentKey);
        if (string.IsNullOrEmpty(content))
        {
            return;
        }
        try
        {
            m_config = JsonConvert.DeserializeObject<Dictionary<string, string>>(content) ?? m_config;
        }
        catch (JsonException e)
        {
            Debug.LogWarning("[Cloud] downloaded config unreadable: " + e.Message);
        }
    }

    /// <summary>The downloaded text under key (e.g. a language's localization), if the server sent one.</summary>
    public bool GetConfigString(string key, out string content)
    {
        content = null;
        return key != null && m_config.TryGetValue(key, out content);
    }

    /// <summary>Takes the server's texts when they are newer than the downloaded ones.</summary>
    private void DownloadConfig()
    {
        if (Server.ConfigVersion == DB.GetInt(ConfigVersionKey))
        {
            return;
        }
        DB.SetString(ConfigContentKey, JsonConvert.SerializeObject(Server.Config));
        DB.SetInt(ConfigVersionKey, Server.ConfigVersion);
        LoadDownloadConfig();
    }
}

using System;
using GameServer;

/// <summary>
/// Kinds of messages players send each other. The number is part of the text key
/// ("MessageType" + number) the inbox shows.
/// </summary>
public enum KiiMsgType
{
    SendFriendRequest = 0,
    SendGiftHeart = 1,
    AskHeart = 2,
    SendAskHeart = 3,
    AskUnLockHelp = 4,
    AgreeUnLockHelp = 5,
    SendReduceRiddleTime = 6,
}

/// <summary>
/// A message in the signed-in player's inbox. Reading (accepting) it does what the sender asked:
/// a friend request makes both players friends, a heart request sends a heart back, an unlock help
/// request sends the agreement back for the stage in MsgData.
/// </summary>
public class CloudMessageData
{
    public string Id { get; private set; }
    public string FromUserId { get; private set; }
    public string DisplayName { get; private set; }
    public string HeadUrl { get; private set; }
    public KiiMsgType MsgType { get; private set; }
    public string MsgData { get; private set; }
    /// <summary>Set when the player accepted the message (the answer may still be on its way).</summary>
    public bool IsRead { get; set; }
    /// <summary>Set once the server took the answer.</summary>
    public bool IsFinished { get; private set; }

    /// <summary>Builds the message from the server's record; the sender's name and head come from their account.</summary>
    public static CloudMessageData From(ServerMessage message, ServerUser sender)
    {
        return new CloudMessageData
        {
            Id = message.Id,
            FromUserId = message.FromUserId,
            DisplayName = sender == null ? string.Empty : sender.DisplayName,
            HeadUrl = sender == null ? string.Empty : sender.HeadUrl,
            MsgType = (KiiMsgType)message.Type,
            MsgData = message.Data,
            IsRead = message.IsRead,
            IsFinished = message.IsFinished,
        };
    }

    public void Read()
    {
        Read(null, null);
    }

    /// <summary>
    /// Accepts the message; success or fail runs on a later frame. A friend request fails when
    /// either friend list is full; a new friend is in CurrentUser.Friends by the time success runs.
    /// </summary>
    public void Read(Action success, Action fail)
    {
        IsRead = true;
        CloudStore.Send(() =>
        {
            if (CloudLoginManager.IsOnline && Answer())
            {
                IsFinished = true;
                Server.FinishMessage(Id);
                if (success != null)
                {
                    success();
                }
            }
            else
            {
                IsRead = false;
                if (fail != null)
                {
                    fail();
                }
            }
        });
    }

    /// <summary>Removes the message from the server.</summary>
    public void Delete()
    {
        CloudStore.Send(() => Server.DeleteMessage(Id));
    }

    private bool Answer()
    {
        string myId = CloudLoginManager.Instance.CurrentUser.UserId;
        switch (MsgType)
        {
            case KiiMsgType.SendFriendRequest:
                if (!Server.AddFriends(myId, FromUserId))
                {
                    return false;
                }
                CloudStore.Instance.LoadFriends();
                return true;
            case KiiMsgType.AskHeart:
                return Server.SendMessage(myId, FromUserId, (int)KiiMsgType.SendAskHeart, string.Empty) != null;
            case KiiMsgType.AskUnLockHelp:
                return Server.SendMessage(myId, FromUserId, (int)KiiMsgType.AgreeUnLockHelp, MsgData) != null;
            default:
                // Hearts, agreements and riddle time are gifts: accepting them asks nothing more.
                return true;
        }
    }
}

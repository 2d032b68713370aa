using System;

/// <summary>
/// A record the game keeps on its server (a friend entry, a player's public data). Save writes it
/// and answers on a later frame with the object and how the request went.
/// </summary>
public abstract class CloudObject
{
    public void Save(Action<CloudObject, CloudRequestState> callback)
    {
        CloudStore.Send(() => Reply(callback, CloudLoginManager.IsOnline && SaveToServer()));
    }

    /// <summary>Writes the record to the server; false when the server has no place for it.</summary>
    protected abstract bool SaveToServer();

    protected void Reply(Action<CloudObject, CloudRequestState> callback, bool success)
    {
        if (callback != null)
        {
            callback(this, new CloudRequestState(success));
        }
    }
}

/// <summary>How a request to the game's server went.</summary>
public class CloudRequestState
{
    public CloudRequestState(bool responseSuccess)
    {
        ResponseSuccess = responseSuccess;
    }

    public bool ResponseSuccess { get; private set; }
}

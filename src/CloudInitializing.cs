/// <summary>Which server the cloud layer signs in to.</summary>
public enum CloudServerType
{
    Kii,
    LandeTro,
}

/// <summary>
/// The cloud layer's connection settings: the server type and the sign-in token the server gave
/// out last time (kept in DB "kiitoken", so the next start signs in to the same account).
/// </summary>
public class CloudInitializing
{
    private const string TokenKey = "kiitoken";

    public CloudInitializing(CloudServerType serverType)
    {
        Instance = this;
        ServerType = serverType;
    }

    public static CloudInitializing Instance { get; private set; }

    public CloudServerType ServerType { get; private set; }

    /// <summary>The saved sign-in token; setting null or empty forgets it.</summary>
    public string Token
    {
        get { return DB.GetString(TokenKey); }
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                DB.DeleteKey(TokenKey);
            }
            else
            {
                DB.SetString(TokenKey, value);
            }
        }
    }
}

/// <summary>
/// Kind of the cloud account (the cloud user's UserType): Default for an account that was never
/// given a name of its own, Guest for one kept only on this device (both are sent to rename before
/// social features), Named once the player has chosen a name.
/// </summary>
public enum UserType
{
    Default,
    Guest,
    Named,
}

/// <summary>
/// Places a full-screen ad is asked for through GGManager.showAD that have a name; the other
/// places pass their own numbers.
/// </summary>
public enum MainOutType
{
    MainMenu,
}

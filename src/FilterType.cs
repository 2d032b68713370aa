/// <summary>
/// The room list filter of UIChallengeRoomList: recommended rooms, or the rooms of area 0, 1 or 2.
/// </summary>
public enum FilterType
{
    Recomanded,
    Star1,
    Star2,
    Star3,
}

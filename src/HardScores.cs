/// <summary>
/// Events that change LocalUser.HardScore (how hard the game plays for this user). Each one's
/// change comes from the "HardScores" table; the number indexes LocalUser.HardScoresCountArray.
/// </summary>
public enum HardScores
{
    HaveyUser,
    NoMoreMove,
}

/// <summary>
/// Achievement ids are the numbers in column 1 of the "Archivement" table; the table's rows are
/// cast to this enum, so only the ids the code names need a name here. 13 to 16 are the
/// challenge, tease and pet achievements that offline mode leaves out.
/// </summary>
public enum ArchivementIDEnum
{
    PassChallengeCount = 13,
    StartChallengeCount = 14,
    SentimentCount = 15,
    PetTotalLevelUp = 16,
}

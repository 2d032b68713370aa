/// <summary>
/// Column 6 of the "Archivement" table. Normal ones go to the first list of the achievement
/// window, every other value to the special list.
/// </summary>
public enum ArchivementType
{
    Normal = 0,
}

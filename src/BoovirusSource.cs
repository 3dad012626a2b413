/// <summary>
/// The virus source obstacle; its VirusSource component does the infecting and keeps it alive.
/// </summary>
public class BoovirusSource : LevelObject
{

}

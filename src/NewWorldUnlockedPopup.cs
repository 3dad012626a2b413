/// <summary>
/// A popup view that adds no members of its own to View.
/// </summary>
public class NewWorldUnlockedPopup : View
{

}

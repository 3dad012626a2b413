/// <summary>
/// Shows a title and message, sizing each text mesh's character limit to its string and setting the
/// scroll length to the message's estimated height.
/// </summary>
public class MessagePopup : View
{
    public tk2dUIScrollableArea ScrollableArea;
    public tk2dTextMesh Message;
    public tk2dTextMesh Title;

    public void SetMessage(string title, string message)
    {
        Title.maxChars = title.Length;
        Title.text = title;
        Message.maxChars = message.Length;
        Message.text = message;
        ScrollableArea.ContentLength = Message.GetEstimatedMeshBoundsForString(message).extents.y * 2;
    }
}

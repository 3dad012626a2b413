using UnityEngine;

/// <summary>
/// A message that ships with the game: tapping it opens the reader and marks it read.
/// </summary>
public class EmbeddedMessageButton : MessageButton
{
	public tk2dTextMesh Title;
	public GameObject UnreadMarker;

	public string CompleteTitle;
	public string Message;

	public void SetMessageRead(bool read)
	{
		UnreadMarker.SetActive(!read);
	}

	private void OnClick()
	{
		ShowMessagePopup(CompleteTitle, Message);
		MarkMessageRead();
		SetMessageRead(true);
	}
}

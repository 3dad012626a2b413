// Stands in for the studio's localization component: puts the localized text of its Key into the text mesh on its
// object.
using UnityEngine;

public class SellariaLocalize : MonoBehaviour
{
	public string Key;

	public void Localize()
	{
		tk2dTextMesh textMesh = GetComponent<tk2dTextMesh>();
		if (textMesh != null)
		{
			textMesh.text = SellariaLocalization.Instance.GetValue(Key);
			textMesh.Commit();
		}
	}
}

using UnityEngine;

public partial class Database
{
	/// <summary>
	/// The game works on a copy of each data page, so the shipped page stays as the default that ResetToDefaultData
	/// brings back. A page not set in the inspector is the data asset of its type's name in Resources; with no such
	/// asset, a page of default values.
	/// </summary>
	private void InitPage<T>(ref T page) where T : DataPage
	{
		T original = page != null ? page : Resources.Load<T>(typeof(T).Name);
		if (original == null)
		{
			page = ScriptableObject.CreateInstance<T>();
			return;
		}

		page = Object.Instantiate(original) as T;
		page.OriginalPage = original;
	}
}

/*
 * A ScriptableObject base that can point to another page and has a dirty flag, which OnEnable
 * clears and SetDirty sets.
 */
using UnityEngine;

public class DataPage : ScriptableObject 
{
	#region Properties
	public DataPage OriginalPage
	{ 
		get;
		set;
	}
	
	public bool IsDirty
	{ 
		get; 
		protected set;
	}
	#endregion Properties

	#region Methods
	public void SetDirty()
	{ 
		IsDirty = true; 
	}
   
	protected virtual void OnEnable()
	{ 
		IsDirty = false; 
	}
	#endregion Methods
}

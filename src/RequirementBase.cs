/*
 * Abstract ScriptableObject condition; subclasses implement IsMet to report whether it holds.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class RequirementBase : ScriptableObject {

	public abstract bool IsMet ();

}

/*
 * Serializable holder of a single Path string, editable wherever Unity serializes it.
 */
using System;
using UnityEngine;

namespace InspectorVar
{
	[Serializable]
	public class Resource
	{
		public string Path;
	}
}

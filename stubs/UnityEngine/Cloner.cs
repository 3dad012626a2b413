// Part of the Object stand-in: Instantiate. A GameObject tree is copied with its components (references that point
// inside the tree re-pointed at the copies), then woken; ScriptableObjects and other assets are copied field by field.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (!Object.Alive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject || original is Component)
			{
				GameObject src = original as GameObject ?? ((Component)original).gameObject;
				Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
				GameObject copy;
				Lifecycle.sSuspend++;
				try
				{
					copy = CopyTree(src, null, map);
					copy.mName = src.name + "(Clone)";
					foreach (KeyValuePair<Object, Object> pair in map)
						if (pair.Key is Component c && !(c is Transform))
							Serial.CopyFields(c, pair.Value, map, 0);
					copy.transform.position = place ? position : src.transform.position;
					copy.transform.rotation = place ? rotation : src.transform.rotation;
				}
				finally
				{
					Lifecycle.sSuspend--;
				}
				if (copy.mActiveSelf && Lifecycle.sSuspend == 0)
					Lifecycle.Activate(copy);
				return map[original];
			}
			if (original is ScriptableObject so)
			{
				ScriptableObject copy = ScriptableObject.CreateBlank(so.GetType());
				Serial.CopyFields(so, copy, null, 0);
				copy.mName = so.name + "(Clone)";
				copy.Wake();
				return copy;
			}
			Object clone = original.ShallowCopy();
			clone.mDestroyed = false;
			clone.mId = Object.NewId();
			Object.sAll.AddOrUpdate(clone, null);
			clone.mName = original.name + "(Clone)";
			Serial.CopyFields(original, clone, null, 0);
			return clone;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name);
			go.mActiveSelf = src.mActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			Transform t = go.transform, st = src.transform;
			if (parent != null)
			{
				t.mParent = parent;
				parent.mChildren.Add(t);
			}
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			map[src] = go;
			map[st] = t;
			foreach (Component c in src.mComponents)
			{
				if (c is Transform || c.mDestroyed)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.mGameObject = go;
				cc.mDestroyed = false;
				go.mComponents.Add(cc);
				if (c is Behaviour b)
					((Behaviour)cc).mEnabled = b.mEnabled;
				map[c] = cc;
			}
			foreach (Transform child in st.mChildren)
				if (!child.mDestroyed)
					CopyTree(child.mGameObject, t, map);
			return go;
		}
	}
}

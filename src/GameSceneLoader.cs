/*
 * Loads the scene named Main as soon as this object awakes.
 */
using UnityEngine;

public class GameSceneLoader : MonoBehaviour {
	void Awake () {
		Application.LoadLevel("Main");
	}
}

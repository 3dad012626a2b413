/*
 * Writes the time left until the next life into the text mesh on the same object every frame, as
 * total minutes and seconds, e.g. "65:07".
 */
using UnityEngine;

public class NextLifeTimer : MonoBehaviour
{
	private tk2dTextMesh _timerLabel;

	private void Awake()
	{
		_timerLabel = GetComponent<tk2dTextMesh>();
	}

	private void Update()
	{
		System.TimeSpan time = LifeSystem.Instance.TimeLeftBeforeNextLife;
		_timerLabel.text = string.Format("{0:00}:{1:00}", (int)time.TotalMinutes, time.Seconds);
	}
}

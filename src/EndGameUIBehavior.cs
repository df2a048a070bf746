/*
 * Calls the colour changer with -1 each time this object is disabled.
 */
using UnityEngine;

public class EndGameUIBehavior : MonoBehaviour
{
	private void OnDisable ()
	{
		GameManager.Instance.colorChanger.SetLevelColor(-1);
	}
}

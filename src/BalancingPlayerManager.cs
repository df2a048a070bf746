/*
 * Keeps a spawned balancing object pinned to a screen-space hook. The hook's position is converted
 * to world space every frame, and a fresh instance is spawned on each enable and destroyed on
 * disable.
 */
using UnityEngine;
public class BalancingPlayerManager : MonoBehaviour
{
	public Transform hookPoint;
	public GameObject balancingPrefab;

	Vector2 hookPos;
	GameObject balancing;

	void Awake () {
		// Awake runs before the first OnEnable, so the first spawn already has a world position.
		// Storing it as a Vector2 drops z, so instances sit at z 0.
		hookPos = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GetComponent<Camera> ().ScreenToWorldPoint (hookPoint.position);
		if (PlayerController.camera != null) {
			// Resets a zoomed player camera to its initial size and snaps ProCamera2D to the
			// origin.
			PlayerController.camera.orthographicSize = PlayerController.initialCameraZoom;
			Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.MoveCameraInstantlyToPosition (Vector2.zero);
		}
	}

	void OnEnable () {
		balancing = Instantiate (balancingPrefab, hookPos, Quaternion.identity);
	}

	void OnDisable () {
		Destroy (balancing);
		balancing = null;
	}

	void Update () {
		hookPos = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GetComponent<Camera> ().ScreenToWorldPoint (hookPoint.position);
		if (balancing != null) {
			balancing.transform.position = hookPos;
		}
	}
}

/*
 * Spawns a burst of coin objects that each ease out to a radius and then move to a target, with
 * starts staggered over totalDuration. The coins are spawned as children and are cleared on the
 * next enable.
 */
using static AlreNor.Services.GameTools.Easings;
using Sirenix.OdinInspector;
using UnityEngine;

public class CollectedMoneyAnimator : MonoBehaviour
{
	public EasingTransition prefab;

	[Header ("Spawn")]
	public int count;
	public float totalDuration;

	[Header ("Radius")]
	public EasingFunctions easingRadius;
	public float minRadius;
	public float maxRadius;
	public float radiusDuration;

	[Header ("Move")]
	public EasingFunctions easingMove;
	public float moveDuration;

	void OnEnable ()
	{
		transform.ForAllChildren (c => {
			Destroy (c.gameObject);
		});
	}

	[Button]
	public void Animate (Transform startingPos, Transform targetPos, int overrideCount = -1)
	{
		// The override is stored in count, so later calls without it reuse that number.
		if (overrideCount >= 0) {
			count = overrideCount;
		}

		Vector3 pos = startingPos.position;
		pos.z = 0;
		for (int i = 0; i < count; i++) {
			GameObject coin = Instantiate (prefab.gameObject, pos, Quaternion.identity, transform);

			EasingTransition easing = coin.GetComponent<EasingTransition> ();

			// Spreads starts evenly before totalDuration: count 5 over 1 second gives delays 0,
			// 0.2, 0.4, 0.6 and 0.8.
			easing.delayToStart = (i / (float)count) * totalDuration;

			easing.minRadius = minRadius;
			easing.maxRadius = maxRadius;
			easing.radiusDuration = radiusDuration;
			easing.moveDuration = moveDuration;
			easing.easingMove = easingMove;
			easing.easingRadius = easingRadius;
			// Positions are copied at call time, so a target that moves later is not followed.
			easing.targetPos = targetPos.position;
			easing.startingPos = pos;
		}
	}
}

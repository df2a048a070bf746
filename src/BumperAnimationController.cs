/*
 * Plays a bounce animation whenever something hits the bumper. It can also give the bumper its own
 * bounciness and replace the hitter's velocity with a fixed impulse.
 */
using UnityEngine;

[RequireComponent (typeof (Animator))]
public class BumperAnimationController : MonoBehaviour
{
	[Header ("Bounciness")]
	public bool overrideBounciness = false;
	public float bounciness = 1.3f;

	[Header ("Force bounce")]
	public bool forceBounce = false;
	public Vector2 forceImpulse = new Vector2 (1f, 1f);

	Animator animator;

	void Awake ()
	{
		animator = GetComponent<Animator> ();

		// Overriding needs a CapsuleCollider2D. Its shared material is cloned so other colliders
		// using it keep their bounciness; without a material nothing changes.
		if (overrideBounciness) {
			CapsuleCollider2D collider = GetComponent<CapsuleCollider2D> ();
			PhysicsMaterial2D material = collider.sharedMaterial;

			if (material == null)
				return;

			PhysicsMaterial2D newMaterial = Object.Instantiate (material);
			newMaterial.bounciness = bounciness;
			collider.sharedMaterial = newMaterial;
		}
	}

	void OnCollisionEnter2D (Collision2D other)
	{
		animator.SetTrigger ("Bounce");

		if (forceBounce) {
			Rigidbody2D rb = other.gameObject.GetComponent<Rigidbody2D> ();
			if (rb == null) {
				return;
			}

			// Zeroing the velocity first makes the result the same whatever the incoming speed.
			rb.velocity = Vector2.zero;
			rb.AddForce (forceImpulse, ForceMode2D.Impulse);
		}
	}
}

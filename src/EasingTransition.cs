/*
 * Shows the attached Image as a two-leg flight and then removes it. The Image is hidden in Awake
 * and the object is placed at startingPos in Start. After an optional delay, Run shows the Image,
 * eases it to a random point around the start, then eases it to targetPos, and finally destroys
 * the whole GameObject.
 */
using UnityEngine;
using static AlreNor.Services.GameTools.Easings;
using UnityEngine.UI;
using AlreNor.Services.DevTools;
[RequireComponent(typeof(Image))]
public class EasingTransition : MonoBehaviour
{
	public Vector3 startingPos;
	public Vector3 targetPos;
	public float delayToStart = 0;
	[Header("Radius")]
	public EasingFunctions easingRadius;
	public float minRadius;
	public float maxRadius;
	public float radiusDuration;
	[Header("Move")]
	public EasingFunctions easingMove;
	public float moveDuration;
	Vector3 radiusPos;
	private Image img;

	public void Awake(){
		img = GetComponent<Image>();
		img.enabled = false;
	}

	public void Start () 
	{
		transform.position = startingPos;
		// Random x and y values in [-1, 1] are normalized to unit length and z is zero, so
		// radiusPos lies between minRadius and maxRadius from startingPos in the XY plane; for
		// example, dir (0.6, 0.8, 0) with a radius of 2 gives an offset of (1.2, 1.6, 0).
		Vector3 dir = new Vector3(Random.Range(-1f,1f), Random.Range(-1f,1f),0).normalized;
		float randomRadius = Random.Range(minRadius,maxRadius);
		radiusPos = startingPos + (dir*randomRadius);

		if(delayToStart > 0){
			
			Sequence.Create()
				.AddDelay(delayToStart)
				.AddAction(Run)
				.Run(0);
		}
		else{
			Run();
		}
	}

	void Run(){
		img.enabled = true;
		// The second leg starts only from the first leg's finish callback, so the two legs run
		// back to back and take radiusDuration plus moveDuration in total.
		startingPos.MoveTo(radiusPos, radiusDuration, newPos=> {
			transform.position = newPos;
		}, () => {
			radiusPos.MoveTo(targetPos, moveDuration, newPos =>{
				transform.position = newPos;
			}, ()=>{
				Destroy(gameObject);
			}, easingMove);
		}, easingRadius);
	}
}

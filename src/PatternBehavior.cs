/*
 * Pattern with empty spawn hooks; editor validation names its end marker after the pattern and
 * zeroes its Y.
 */
using AlreNor.Services.GameTools.PatternSpawner;
using UnityEngine;

public class PatternBehavior : PatternController
{

	protected override void AfterSpawn()
	{
	}

	protected override void BeforeDespawn()
	{
	}
	
	private void OnValidate()
	{
		if (EndObject != null)
		{
			EndObject.gameObject.name = "End_" + gameObject.name;
			EndObject.SetPositionY(0);
		}
	}

}

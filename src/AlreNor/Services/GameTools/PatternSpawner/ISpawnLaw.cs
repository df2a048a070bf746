/*
 * A spawn law resolves a random PatternController from an IPatternPicker, a parameter dictionary
 * and an optional last pattern; LAW_TYPE lists the law kinds.
 */
using RSG;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
	public interface ISpawnLaw
	{
		IPromise<PatternController> GetRandomPattern(IPatternPicker patternPicker, 
			Dictionary<string, object> parameters, PatternController last = null);
	}

	public enum LAW_TYPE
	{
		RANDOM_PROBA,
		LEVEL
	}
}

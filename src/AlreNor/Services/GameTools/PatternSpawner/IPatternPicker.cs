/*
 * Contract for choosing a PatternController asynchronously from a parameter dictionary, either at
 * random with an optional previous pattern or as a specific one; PICKER_TYPE names the picker
 * kinds.
 */
using RSG;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
	public interface IPatternPicker
	{
		IPromise<PatternController> GetRandomPattern(Dictionary<string, object> parameters,
			PatternController last = null);
		IPromise<PatternController> GetSpecificPattern(Dictionary<string, object> parameters);
	}

	public enum PICKER_TYPE
	{
		DIFFICULTY
	}
}

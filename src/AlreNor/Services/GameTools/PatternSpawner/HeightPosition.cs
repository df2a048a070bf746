/*
 * Vertical spawn heights; the values 1, 2 and 4 are distinct bits that can be OR-ed together.
 */
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
	public enum HeightPosition {
		Low = 1,
		Mid = 2,
		High = 4
	}
}

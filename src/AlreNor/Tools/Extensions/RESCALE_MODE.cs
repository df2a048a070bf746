/*
 * Two rescaling modes, FIT and COVER, with FIT as the default 0.
 */
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
	public enum RESCALE_MODE
	{
		FIT, COVER
	}
}

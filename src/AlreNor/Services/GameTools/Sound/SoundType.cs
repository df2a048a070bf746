/*
 * Sound categories, keeping effects separate from music, with FX as the default.
 */
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.Audio;

namespace AlreNor.Services.GameTools.Sound
{
	public enum SoundType
	{
		FX, Music
	}
}

/*
 * Severities for info boxes and the named colors a progress bar may use.
 */
using UnityEngine;

namespace NaughtyAttributes
{
	public enum InfoBoxType
	{
		Normal,
		Warning,
		Error
	}

	public enum ProgressBarColor
	{
		Red,
		Pink,
		Orange,
		Yellow,
		Green,
		Blue,
		Indigo,
		Violet,
		White
	}
}

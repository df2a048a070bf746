/*
 * Kinds of haptic feedback; SelectionChange is the default 0, and None sits last.
 */
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.GameTools.FeedbackHaptic
{
	public enum FeedbackHapticType
	{
		SelectionChange,
		ImpactLight,
		ImpactMedium,
		ImpactHeavy,
		Success,
		Warning,
		Failure,
		None
	}
}

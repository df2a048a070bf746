/*
 * Plays haptic feedback on the device: every kind but None makes the device vibrate.
 */
using UnityEngine;

namespace AlreNor.Services.GameTools.FeedbackHaptic
{
	public static class FeedbackHapticHandler
	{
		/// <summary>
		/// Vibrates the device for the given kind of feedback; None does nothing.
		/// </summary>
		public static void Trigger(FeedbackHapticType type)
		{
			if (type != FeedbackHapticType.None)
				Handheld.Vibrate();
		}
	}
}

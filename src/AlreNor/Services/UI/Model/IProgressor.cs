/*
 * Read-only progress: a current value against a maximum, with its ratio and a completion flag.
 */
using System;

namespace AlreNor.Services.UI.Model
{
	public interface IProgressor
	{
		int Progress { get; }
		int Max { get; }
		float Ratio { get; }
		bool IsComplete { get; }
	}
}

/*
 * Outcome of a charset prober: still detecting, found it, or not this one.
 */
using System.Runtime.CompilerServices;
namespace Helper.CharsetDetector.Core.Probers
{
	public enum ProbingState
	{
		Detecting,
		FoundIt,
		NotMe
	}
}

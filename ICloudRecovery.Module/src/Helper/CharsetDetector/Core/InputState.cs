/*
 * Three input states the charset detector tracks, named by the kind of byte seen.
 */
using System.Runtime.CompilerServices;
namespace Helper.CharsetDetector.Core
{
	internal enum InputState
	{
		PureASCII,
		EscASCII,
		Highbyte
	}
}

// Part of the stand-in for Unity: an audio clip (a name only; nothing is played).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
	}
}

// Part of the stand-in for Unity: an audio clip (a name only; nothing is played). A missing clip loads as a blank placeholder.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
	}
}

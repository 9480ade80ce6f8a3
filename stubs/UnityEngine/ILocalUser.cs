// Part of the stand-in for Unity: the signed-in player of a social platform.
using System;

namespace UnityEngine
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}

/*
 * Common plain base class with an overridable Description hook that does nothing.
 */
using UnityEngine;

namespace LORBERIA
{
	public class SystemBase
	{
		protected virtual void Description( object tMsg ) {}
	}
}

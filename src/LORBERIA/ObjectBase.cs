/*
 * Common MonoBehaviour base with an overridable Description hook that does nothing.
 */
namespace LORBERIA
{
	using UnityEngine;

	public class ObjectBase : MonoBehaviour
	{
		protected virtual void Description( object tMsg ) {}
	}
}

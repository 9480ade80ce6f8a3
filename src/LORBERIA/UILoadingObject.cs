/*
 * Empty shared base, derived from ObjectBase, for the self-destroying UI loading helpers.
 */
using UnityEngine;

namespace LORBERIA
{
	/// <summary>UILoaingオブジェクト基底クラス</summary>
	/// <description>便利なクラスとして、Update内で処理を行うobjクラスとCoroutineを扱うobjクラス、
	/// 他フレーム動作はUIComponent側のインターフェースで実装される。</description>
	public class UILoadingObject : ObjectBase
	{
		public UILoadingObject()
		{
		}
	}// UILoadingObject
}

using UnityEngine;
using LORBERIA;

namespace Bom
{
	/// <summary>ニコポータルのシーケンス</summary>
	public class NicoPortalSequence : BomSequenceBase
	{
		#region Public Var & Enm & Stc

		/// <summary>コンストラクタ</summary>
		public NicoPortalSequence() : base() {}

		#endregion Public Var & Enm & Stc



		#region Private Var & Enm & Stc

		#endregion Private Var & Enm & Stc



		/// <summary>シーケンス開始</summary>
		public static void StartSequence()
		{
		}



		/// <summary>初期化</summary>
		public override void OnInitialize( Sequence tPreSeq)
		{
#if UNITY_IOS || UNITY_ANDROID
#else
			OnClosedView();
#endif
		}



		/// <summary>終了：遷移時に必ず呼ばれる</summary>
		public override void OnTerminate()
		{
		}



		/// <summary>ニコポータルが閉じられた時に呼ばれる</summary>
		private void OnClosedView()
		{
			BomGameEngine.GetInstance().GetSequenceManager().RemoveAt(this);
		}
	}
}

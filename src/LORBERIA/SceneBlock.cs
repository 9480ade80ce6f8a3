/*
 * Marks one rectangular region of a level as a component. Its rectangle starts at the transform
 * position and takes its size from CurrentLevelSettings plus extraWidth and extraHeight. The
 * geometry helpers build on GetRect: Contains(Rect) depends on the horizontal and vertical delta
 * methods, and GetShiftRect scales cameraShiftInfo.targetRect by it. Each block links to up to two
 * next blocks, and DisableNext can switch off their automatic activation. Activate and Deactivate
 * switch the GameObject and notify every LevelObjectBase below it, while the Invoke methods
 * broadcast named messages down the hierarchy without requiring a receiver.
 */
using UnityEngine;
using System;

namespace LORBERIA
{
	//----------------------------------------------------
	/// <summary>
	/// シーンブロック
	/// </summary>
	public class SceneBlock : ObjectBase
	{
		[Serializable]
		public class ScrollLockInfo
		{
			public bool lockLeft = false;
			public bool lockRight = false;
			public bool lockUp = false;
			public bool lockDown = false;
		}

		[Serializable]
		public class ShiftInfo
		{
			public Vector2	current	= Vector2.zero;
			public Vector2	target	= Vector2.zero;
			/// <summary>
			/// Holds fractions of the extended block size rather than world units; GetShiftRect
			/// converts them.
			/// </summary>
			public Rect	targetRect;
		}

		public enum SmoothMode
		{
			None,
			VerticalAdjustLeftToRight,
			VerticalAdjustRightToLeft,
			VerticalDownToUp,
			VerticalUpToDown,
		}

		/// <summary>
		/// シーンブロックの種類
		/// </summary>
		public enum Type
		{
			/// <summary>一般です</summary>
			Normal,
			/// <summary>スタート用のシーンです。このシーンブロックから開始されます。</summary>
			Start,
		}

		/// <summary>シーンブロックの種類</summary>
		public Type				type;

		/// <summary>次のシーンブロック</summary>
		public SceneBlock		nextSceneBlock;
		/// <summary>別パターンの次のシーンブロック</summary>
		public SceneBlock		nextSceneBlockAlt;

		/// <summary>次のシーンブロックを有効にするか</summary>
		public bool				autoActivateNext = true;
		/// <summary>別パターンの次のシーンブロックを有効にするか</summary>
		public bool				autoActivateNextAlt = true;

		/// <summary>エリアを広げる横幅</summary>
		public float			extraWidth;
		/// <summary>エリアを広げる縦幅</summary>
		public float			extraHeight;

		/// <summary>シーンブロックを移動してもリンクを切らないようにする</summary>
		public bool				keepLinksOverSceneBlock;

		[HideInInspector]
		public bool				canEnter	= false;
		[HideInInspector]
		public UnityEngine.Object		contentsPrefab;


		/// <summary>スクロールロック情報</summary>
		public ScrollLockInfo	scrollLockInfo	= new ScrollLockInfo();

		/// <summary>カメラシフト情報</summary>
		public ShiftInfo		cameraShiftInfo = new ShiftInfo();

		//---------------------------------------------
		/// <summary>
		/// 別パターンの次シーンを含めて
		/// シーン移動を抑制する
		/// </summary>
		public void DisableNext()
		{
			// This block's flags are always cleared, but a next block's flags are cleared only
			// when its GameObject is itself active, so inactive next blocks keep theirs.
			autoActivateNext = false;
			autoActivateNextAlt = false;

			if(nextSceneBlock != null && nextSceneBlock.gameObject.activeSelf){
				nextSceneBlock.autoActivateNext = false;
				nextSceneBlock.autoActivateNextAlt = false;
			}
			if(nextSceneBlockAlt != null && nextSceneBlockAlt.gameObject.activeSelf){
				nextSceneBlockAlt.autoActivateNext = false;
				nextSceneBlockAlt.autoActivateNextAlt = false;
			}
		}

		//--------------------------------------------------
		/// <summary>
		/// シーンブロックの中心座標
		/// </summary>
		public Vector3 Center{
			get{
				// With a rect at (20, 0) sized 14 by 6, the centre is (27, 3, 0); z is always
				// zero.
				Rect r = GetRect();
				return new Vector3(r.x + r.width / 2.0f, r.y + r.height / 2.0f, 0.0f);
			}
		}

		//--------------------------------------------------
		/// <summary>
		/// シーンブロック占有領域にあるか
		/// 判定は有効誤差0.01で処理されます
		/// </summary>
		/// <returns><c>true</c>, if contains was scened, <c>false</c> otherwise.</returns>
		/// <param name="position">Position.</param>
		public bool Contains(Vector2 position)
		{
			// シーンブロックの占有領域を取得する
			Rect r = GetRect();

			// Grows the rect by 0.01 on every side, so a point at x = 34.005 still counts as
			// inside a block that ends at 34.
			float epsilon = 0.01f;
			r.x -= epsilon;	r.width += epsilon*2;
			r.y -= epsilon;	r.height += epsilon*2;

			return r.Contains(position);
		}

		//--------------------------------------------------
		/// <summary>
		/// 指定した領域がシーンブロック占有領域に含まれているか
		/// </summary>
		/// <returns><c>true</c> if the scene blco will; otherwise, <c>false</c>.</returns>
		/// <param name="otherRect">Other rect.</param>
		public bool Contains(Rect otherRect)
		{
			// True only when otherRect sticks out on neither axis; unlike the point overload,
			// there is no tolerance here.
			if( GetVerticalDelta(otherRect).delta == 0.0f ) {
				if( GetHorizontalDelta(otherRect).delta == 0.0f ) {
					return true;
				}
			}

			return false;
		}

		//--------------------------------------------------
		/// <summary>
		/// シーンブロック拡張なしの占有領域を取得する
		/// </summary>
		/// <returns></returns>
		public Rect GetBaseRect()
		{
			// シーンブロックの占有領域を取得する
			float x = this.transform.position.x;
			float y = this.transform.position.y;
			// The transform position is the rect's minimum corner, not its centre, and every block
			// has the same base size from the current level settings.
			float width = CurrentLevelSettings.SceneBlockWidth;
			float height = CurrentLevelSettings.SceneBlockHeight;
			return new Rect(x, y, width, height);
		}
		//--------------------------------------------------
		/// <summary>
		/// シーンブロック拡張ありの占有領域を取得する
		/// </summary>
		/// <returns></returns>
		public Rect GetRect()
		{
			// The extra size extends only toward +x and +y because the origin stays put: a block
			// at x 20 with base width 10 and extraWidth 4 spans 20 to 34.
			Rect baseRect = GetBaseRect();

			// 拡張分
			baseRect.width += extraWidth;
			baseRect.height += extraHeight;

			return baseRect;
		}

		//--------------------------------------------------
		/// <summary>
		/// カメラSHIFT処理対象領域を取得する
		/// </summary>
		/// <returns></returns>
		public Rect GetShiftRect()
		{
			// targetRect holds fractions: for a block at x 20 with extended width 14, a targetRect
			// x of 0.5 and width of 0.5 give a world rect that starts at 27 and is 7 wide.
			Rect r = cameraShiftInfo.targetRect;
			Rect baseRect = GetRect();

			// 矩形の位置から、配置座標に進めます
			r.x = gameObject.transform.position.x + baseRect.width * r.x;
			r.y = gameObject.transform.position.y + baseRect.height * r.y;

			// 矩形のサイズを進めます
			r.width = baseRect.width * r.width;
			r.height = baseRect.height * r.height;

			return r;
		}

		//----------------------------------------------
		/// <summary>
		/// 指定したシーンブロック範囲と比較したデルタ情報を取得する
		/// </summary>
		/// <returns>The horizontal delta.</returns>
		/// <param name="otherRect">Other rect.</param>
		public DeltaInfo GetHorizontalDelta(Rect otherRect)
		{
			DeltaInfo d = new DeltaInfo();
			d.sceneBlock = this;

			Rect r = GetRect();

			// Negative when otherRect sticks out to the left, positive when it sticks out to the
			// right, and zero when it fits. The left side is tested first, so a rect overhanging
			// both sides reports the left overhang. Against 20..34, the range 18..28 gives -2 and
			// 30..36 gives +2.
			if ( otherRect.min.x < r.min.x ) {
				d.delta = otherRect.min.x - r.min.x;
			}
			else if ( otherRect.max.x > r.max.x ) {
				d.delta = otherRect.max.x - r.max.x;
			}
			
			return d;
		}
		//----------------------------------------------
		/// <summary>
		/// 指定したシーンブロック範囲と比較したデルタ情報を取得する
		/// </summary>
		/// <returns>The vertical delta.</returns>
		/// <param name="otherRect">Other rect.</param>
		public DeltaInfo GetVerticalDelta(Rect otherRect)
		{
			DeltaInfo d = new DeltaInfo();
			d.sceneBlock = this;

			Rect r = GetRect();

			// Follows the horizontal rule on y: the overhang below min y is negative and is
			// checked first.
			if ( otherRect.min.y < r.min.y ) {
				d.delta = otherRect.min.y - r.min.y;
			}
			else if ( otherRect.max.y > r.max.y ) {
				d.delta = otherRect.max.y - r.max.y;
			}
			
			return d;
		}

		//------------------------------------------------------------
		/// <summary>
		/// データが補正のデータ更新時に
		/// 連続する場合の補正の処理用の為のデータ
		/// </summary>
		public struct DeltaInfo
		{
			public SceneBlock	sceneBlock;
			/// <summary>
			/// Zero when the rect fits on that axis; otherwise the signed overhang.
			/// </summary>
			public float	delta;

			// これ以上伸ばすと連鎖に巻き込まれて
			// フィックスしたシーンブロックと隣接する
			// シーンブロックがフィックスの一部になってしまう。
			//
			// なるべくこの状況は発生しない用にセンターを選択するようにしたいが・・・
			public bool		isFixFirst;
		}

		//---------------------------------------------------
		/// <summary>
		/// シーンブロックを作る
		/// </summary>
		/// <returns>The create.</returns>
		/// <param name="parent">Parent.</param>
		public static SceneBlock Create(GameObject parent = null)
		{
			GameObject obj = new GameObject("SceneBlock");
			if(parent != null){
				obj.transform.parent = parent.transform;
			}

			// The cast cannot fail because AddComponent was given typeof(SceneBlock).
			SceneBlock sceneBlock = (SceneBlock)obj.AddComponent(typeof(SceneBlock));
			return sceneBlock;
		}

		
		//-----------------------------------------------
		/// <summary>
		/// シーンブロックを有効にする
		/// 
		/// 必要なサブパーツをプレハブから自動的に展開し
		/// 配下のLevelObjectBaseに有効化を通知します。
		/// </summary>
		public void Activate()
		{
			// The object is activated before unpacking, and the search runs after unpacking and
			// includes inactive children, so anything unpacked under the block also gets
			// OnLevelActive(true).
			gameObject.SetActive(true);

			// 展開
			LevelPlayer.UnpackSceneBlockChildrenFromPrefab(this);
			
			// このシーンブロック以下で
			// LevelObjectBase型を持つ者のメソッドを呼び出す
			LevelObjectBase[] lb = GetComponentsInChildren<LevelObjectBase>(true);
			foreach ( LevelObjectBase l in lb ) {
				l.OnLevelActive(true);
			}
		}

		//-------------------------------------------
		/// <summary>
		/// シーンブロックを無効にする
		/// </summary>
		public void Deactivate()
		{
			// このシーンブロック以下で
			// LevelObjectBase型を持つ者のメソッドを呼び出す
			LevelObjectBase[] lb = GetComponentsInChildren<LevelObjectBase>(true);
			// Mirrors Activate in reverse: listeners hear OnLevelActive(false) while the block is
			// still active, and only then is the object switched off.
			foreach ( LevelObjectBase l in lb ) {
				l.OnLevelActive(false);
			}

			gameObject.SetActive(false);
		}

		//------------------------------------------
		/// <summary>
		/// Levelが開始したらブロードキャストにより、
		/// フックする
		/// </summary>
		public void InvokeOnLevelStarted()
		{
			// DontRequireReceiver stops Unity from logging an error when no component under the
			// block handles the message; the same holds for each broadcast below.
			BroadcastMessage("OnLevelStarted", SendMessageOptions.DontRequireReceiver);
		}


		//------------------------------------------------
		/// <summary>
		/// Blockを移動する場合
		/// </summary>
		public void InvokeOnSceneBlockMoveOut()
		{
			BroadcastMessage("OnSceneBlockMoveOut", SendMessageOptions.DontRequireReceiver);
		}

		//------------------------------------------------
		/// <summary>
		/// Blockが移動してきた場合
		/// </summary>
		public void InvokeOnSceneBlockMoveIn()
		{
			BroadcastMessage("OnSceneBlockMoveIn", SendMessageOptions.DontRequireReceiver);
		}

		//------------------------------------------------
		/// <summary>
		/// Blockが有効になったか
		/// </summary>
		public void InvokeOnSceneBlockActivate()
		{
			BroadcastMessage("OnSceneBlockActivate", SendMessageOptions.DontRequireReceiver);
		}

		//------------------------------------------------
		/// <summary>
		/// 次のBlockがロードされたか
		/// </summary>
		public void InvokeOnSceneBlockNext()
		{
			BroadcastMessage("OnSceneBlockNext", SendMessageOptions.DontRequireReceiver);
		}

		public void InvokeOnNotifyMoveLeft()
		{
			BroadcastMessage("OnNotifyMoveLeft", SendMessageOptions.DontRequireReceiver);
		}
		
		public void InvokeOnNotifyMoveRight()
		{
			BroadcastMessage("OnNotifyMoveRight", SendMessageOptions.DontRequireReceiver);
		}
		
		public void InvokeOnNotifyMoveUp()
		{
			BroadcastMessage("OnNotifyMoveUp", SendMessageOptions.DontRequireReceiver);
		}
		
		public void InvokeOnNotifyMoveDown()
		{
			BroadcastMessage("OnNotifyMoveDown", SendMessageOptions.DontRequireReceiver);
		}
	}
}

/*
 * Runs callbacks after a delay: Invoke queues an action under a lock into a pending list, and
 * UpdateSystem moves pending entries into the active list, counts each down by the frame's delta
 * time, and runs and removes those reaching zero.
 */
using System;
using System.Collections.Generic;
using LORBERIA;
using UnityEngine;


namespace Bom
{
	public class BomInvokeController : SystemBase
	{
		public class ActionInfo {
			public Action action;
			public float time;
		}

		// -------------------
		// パブリックメソッド
		// -------------------

		///<summary>初期化</summary>
		///<return>true = 成功</return>
		public virtual bool Initialize()
		{
			isActionAdded = false;
			actionAddList.Clear();
			actionList.Clear();
			return true;
		}

		///<summary>システム処理（１ループで常時実行）</summary>
		///<return>true = 成功</return>
		public virtual bool UpdateSystem()
		{
			// 予約一時処理
			if( isActionAdded ) {
				lock( this ) {
					isActionAdded = false;
					actionList.AddRange( actionAddList );
					actionAddList.Clear();
				}
			}

			if( actionList.Count <= 0 ) {
				return true;
			}

			// 駆動処理
			for( int n = actionList.Count - 1; 0 <= n; n-- ) {
				ActionInfo actionInfo = actionList[n];
				if( actionInfo == null ) {
					actionList.RemoveAt( n );
					continue;
				}
				actionInfo.time -= Time.deltaTime;
				// Invoke(0, a) runs on its first pass.
				if( actionInfo.time <= 0 ) {
					actionList.RemoveAt( n );
					actionInfo.action();
				}
			}
				
			return true;
		}

		public void Invoke( float time, Action action ) {
			lock( this ) {
				isActionAdded = true;
				actionAddList.Insert(0, new ActionInfo(){action = action, time = time} );
			}
		}

		// -------------------
		// メンバー変数
		// -------------------

		private bool isActionAdded;
		private List<ActionInfo> actionAddList = new List<ActionInfo>();
		private List<ActionInfo> actionList = new List<ActionInfo>();
	}
}

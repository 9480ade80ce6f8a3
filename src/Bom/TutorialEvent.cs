/*
 * Base class for tutorial events: it gives derived events helpers to show dialogue messages,
 * message plates pinned to world positions, target markers, red focus frames and arrows, and to
 * pause the game, record results and leave the stage. Marker prefabs are loaded in Awake, and
 * LoadPrefab loads again any that are still null before each use. Each created object is kept in
 * its own list or key group, so the matching Delete method can hand it back to PrefabPool or
 * destroy its plate. OnEventUpdate drives the task manager: tasks in the INITIALIZE queue block
 * everything else, and the later queues run only while the event is not paused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using BomType;
namespace Bom
{

    /// <summary>
    /// チュートリアルイベント処理
    /// </summary>
    public class TutorialEvent : UnitEvent
    {
        /// <summary>
        /// クリアメッセージを自動で消すまでの時間
        /// </summary>
        protected const float TIMELIMIT_MESSAGE_TIME = 30f;

        /// <summary>
        /// プレイヤーのポップメッセージ位置
        /// </summary>
        protected readonly Vector3 PLAYER_POP_MSG_VECTOR = new Vector3( 0.4f, 0.5f, 0f );

        // プレハブ群
        class PrefabData
        {
            /// <summary>
            /// Prefab from the "Tutorial_Arrow" path, instantiated by both SetAllow overloads.
            /// </summary>
            public GameObject allow;
            /// <summary>
            /// Prefab from the "GleamRoundBox" path, used by SetFocus and SetFocusSmall; an
            /// instance without a GleamRoundBox component is destroyed at once.
            /// </summary>
            public GameObject blinkBox;
            /// <summary>
            /// Prefab from the "Tutorial_Focus" path, instantiated by every SetTarget overload.
            /// </summary>
            public GameObject target;
        };
        /// <summary>
        /// Shared by Awake and LoadPrefab; each slot is loaded only while it is null, so a prefab
        /// that has loaded is never loaded again.
        /// </summary>
        PrefabData m_prefabData = new PrefabData();
        /// <summary>
        /// タスク種別
        /// </summary>
        private enum TASK_TYPE
        {
            /// <summary>
            /// While this queue holds any task, OnEventUpdate runs only this queue and returns
            /// before the pause check and the other queues.
            /// </summary>
            INITIALIZE,
            /// <summary>
            /// GotoGameClear queues Task_goToResult here; it runs only on updates where the event
            /// is not paused.
            /// </summary>
            GOTO_SEQUENCE,
            /// <summary>
            /// Upper bound, not included, of the loop in OnEventUpdate; with the current values
            /// only GOTO_SEQUENCE (1) is executed there.
            /// </summary>
            MAX_NUM
        };

        /// <summary>
        /// target表示用オブジェクト
        /// </summary>
        List<GameObject> m_targetObjectList = new List<GameObject>();
        /// <summary>
        /// blinkBox表示用オブジェクト
        /// </summary>
        List<GameObject> m_blinkBoxObjectList = new List<GameObject>();
        /// <summary>
        /// allow表示用オブジェクト
        /// </summary>
        List<GameObject> m_allowObjectList = new List<GameObject>();
        /// <summary>
        /// メッセージオブジェクト
        /// </summary>
        Dictionary<int, List<BomUIComponent>> m_popMessageObjectList = new Dictionary<int, List<BomUIComponent>>();
        /// <summary>
        /// タスクマネジャ
        /// </summary>
        LORBERIA.TaskManager m_taskManager = new LORBERIA.TaskManager(10, 50, 1000);
        /// <summary>
        /// メッセージタグ
        /// </summary>
        string m_messageTag = string.Empty;


        /// <summary>
        /// Loads the three marker prefabs and asks PrefabPool to reserve one instance of each
        /// asynchronously. If no engine instance exists yet, the prefabs stay null and LoadPrefab
        /// loads them on first use, but without a pool reservation.
        /// </summary>
        protected override void Awake()
        {
            // The UnitEvent setup runs first, before any resources are requested.
            base.Awake();
            if (BomGameEngine.GetInstance() != null)
            {
                LORBERIA.ResourceManager resMgr = BomGameEngine.GetInstance().GetResourceManager();
                if (m_prefabData.target == null)
                {
                    m_prefabData.target = resMgr.LoadAsset(ASSET_BUNDLES.EFFECT.GetPrefabPath("Tutorial_Focus")) as GameObject;
                    PrefabPool.ReserveAsync(m_prefabData.target, 1);
                }
                if (m_prefabData.blinkBox == null)
                {
                    m_prefabData.blinkBox = resMgr.LoadAsset(ASSET_BUNDLES.EFFECT.GetPrefabPath("GleamRoundBox")) as GameObject;
                    PrefabPool.ReserveAsync(m_prefabData.blinkBox, 1);
                }
                if (m_prefabData.allow == null)
                {
                    m_prefabData.allow = resMgr.LoadAsset(ASSET_BUNDLES.EFFECT.GetPrefabPath("Tutorial_Arrow")) as GameObject;
                    PrefabPool.ReserveAsync(m_prefabData.allow, 1);
                }
            }

        }
        #region //---

        /// <summary>
        /// Adds nothing to the UnitEvent start handling.
        /// </summary>
        protected override void OnEventStart()
        {
            base.OnEventStart();
        }

        /// <summary>
        /// 更新
        /// </summary>
        protected override void OnEventUpdate()
        {
            // The base update runs before the tasks, so base state is current when tasks run.
            base.OnEventUpdate();

            // 初期化タスク中は他の動作停止
            if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
            {
                // Returning here means IsPause is not checked and GOTO_SEQUENCE tasks cannot run
                // until the initialization queue is empty.
                m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
                return;
            }

            // 通常一時停止
            if (IsPause())
            {
                // A pause freezes the transition tasks, so a result transition queued by
                // GotoGameClear waits until the pause ends.
                return;
            }
            // Runs each queue index from GOTO_SEQUENCE up to MAX_NUM, in enum order.
            for (int i = (int)TASK_TYPE.GOTO_SEQUENCE, num = (int)TASK_TYPE.MAX_NUM; i < num; i++)
            {
                m_taskManager.Execute(i);
            }
        }
        #endregion


    	// 指定タグのメッセージ表示
        /// <summary>
        /// 指定タグのメッセージ表示か取得
        /// </summary>
        /// <returns>指定タグのメッセージ表示</returns>
    	protected string GetMessageTag()
    	{
    		// Holds the code given to the last non-empty SetMessage call. It becomes empty when
    		// SetMessage gets a null or empty code, or when DeleteMessage closes a message that
    		// had begun.
    		return m_messageTag;
    	}

    	// キー取得
        /// <summary>
        /// キー取得
        /// </summary>
        /// <returns>キーリスト</returns>
    	protected List<int> GetPopMessageKeys()
    	{
    		// Returns a copy of the keys, so a caller can call DeletePopMessage while it walks the
    		// result without changing the collection it walks.
    		return new List<int>( m_popMessageObjectList.Keys );
    	}
        /// <summary>
        /// キーが含まれているか
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>キーが含まれているか</returns>
    	protected bool IsPopMessageKeys( int key )
    	{
    		// A key is either the one passed to SetPopMessage or, when 0 was passed, the hash of
    		// the message text.
    		return m_popMessageObjectList.ContainsKey( key );
    	}

        /// <summary>
        /// 入力待機中か取得
        /// </summary>
        /// <returns>入力待機中か</returns>
        protected bool IsMessageWaitInput()
        {
            // This and the two checks below query the engine's UI controller on every call;
            // nothing is cached here.
            return BomGameEngine.GetInstance().GetUIController().IsMessageWaitInput();
        }

        /// <summary>
        /// メッセージの表示完了済みか
        /// </summary>
        /// <returns>メッセージの表示完了済みか</returns>
        protected bool IsMessageEnd()
        {
            return BomGameEngine.GetInstance().GetUIController().IsMessageEnd();
        }

        /// <summary>
        /// メッセージ削除完了済みか
        /// </summary>
        /// <returns>メッセージの削除完了済みか</returns>
        protected bool IsMessageDeleteEnd()
        {
            // Reports the UI controller's IsMessageWaitEnd state.
            return BomGameEngine.GetInstance().GetUIController().IsMessageWaitEnd();
        }

        /// <summary>
        /// ターゲットが現在設定されているか
        /// </summary>
        /// <param name="obj">調査対象</param>
        /// <returns>ターゲットが現在設定されているか</returns>
        protected bool IsTarget( GameObject obj )
        {
            // A marker matches when its transform parent is obj. For plain objects, SetTarget
            // explicitly parents the marker to the object, so this tells whether obj currently has
            // one.
            foreach( GameObject target in m_targetObjectList ){
                if( target.transform.parent.gameObject == obj )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 初回プレイか
        /// </summary>
        /// <returns>初回プレイかどうか</returns>
        protected bool IsFirstPlay()
        {
            // Reads the stage data of the level currently running from the level flow.
            GameLevelFlow gameLevelFlow = BomGameEngine.GetInstance().GetGameLevelFlow();
            BattleParameter battleParameter = gameLevelFlow.GetNowLevelParameter<BattleParameter>();
            // Missing stage data or user data counts as a first play.
            if (battleParameter.stageData == null || battleParameter.stageData.userData == null)
            {
                return true;
            }
            // Returns true when the clear count is 0 or less. For example, clear = 0 gives true
            // and clear = 1 gives false.
            return battleParameter.stageData.userData.clear <= 0;
        }

        /// <summary>
        /// メッセージをセット
        /// </summary>
        /// <param name="messageCode">メッセージのコード</param>
        /// <param name="isWaitInput">入力待機にするか</param>
        protected void SetMessage( string messageCode, bool isWaitInput = false )
        {
            // Uses the M frame type as the default.
            SetMessage(messageCode, BomUIController.MessageType.M, isWaitInput);
        }

        /// <summary>
        /// メッセージをセット
        /// </summary>
        /// <param name="messageCode">メッセージのコード</param>
        /// <param name="type">メッセージ枠の種類</param>
        /// <param name="isWaitInput">入力待機にするか</param>
        protected void SetMessage(string messageCode, BomUIController.MessageType type, bool isWaitInput = false)
        {
            BomUIController ui = BomGameEngine.GetInstance().GetUIController();
            // A null or empty code works as "hide": it closes the open message box and clears the
            // tag.
            if( messageCode == null || messageCode.Equals( String.Empty ) ){
                DeleteMessage();
                m_messageTag = String.Empty;
                return;
            }
            // A new box is begun only when none is open, and only then is the type used. Before a
            // Long box the character picture is hidden first. Later calls add lines to the open
            // box.
            if( !ui.IsMessageBegan() ){
            	if (type == BomUIController.MessageType.Long) {
                	ui.EndMessageChara();
            	}
                ui.BeginMessage( type );
            }
            m_messageTag = messageCode;
            ui.AddMessage( messageCode );
            // The game timer is stopped while the player reads, and the callback restarts it on
            // input. This keeps the reading time out of GetTotalTime, which the result play time
            // is taken from.
            if( isWaitInput ){
                BomGameEngine.GetCommonWork().GameTimer.StopTimer();
                ui.AddMessageWaitInput((object p) => {
                    BomGameEngine.GetCommonWork().GameTimer.StartTimer();
                });
            }
        }

        /// <summary>
        /// キャラクター絵表示状態変更
        /// </summary>
        /// <param name="isVisible">キャラクター絵表示するか</param>
        protected void SetMessageChara( bool isVisible )
        {
            // Uses the Default character type.
            SetMessageChara( isVisible, BomUIController.MessageCharaType.Default );
        }

        /// <summary>
        /// キャラクター絵表示状態変更
        /// </summary>
        /// <param name="isVisible">キャラクター絵表示するか</param>
        /// <param name="type">表示するキャラクター種別</param>
        protected void SetMessageChara( bool isVisible, BomUIController.MessageCharaType type )
        {
            BomUIController ui = BomGameEngine.GetInstance().GetUIController();
            if( isVisible ){
                // True begins showing the picture of the given type; false ends it, and the type
                // is then ignored.
                ui.BeginMessageChara( type );
            }else{
                ui.EndMessageChara();
            }
        }

        /// <summary>
        /// ターゲット設定
        /// </summary>
        /// <param name="cellPos">対象場所</param>
        protected GameObject[] SetTarget( MapCell.Position cellPos )
        {
            // Places one marker at the centre of the cell's world rectangle and fits it to that
            // rectangle. The returned array always has one element, and that element is null when
            // instantiation fails.
            LoadPrefab();
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            Map map = commonWork.Map;
            Rect rect = map.GetWorldRect( cellPos );
            // Created through this event's InstantiateChild2D, so it is not parented to any unit,
            // and IsTarget checks against this event instead.
            GameObject targetObj = InstantiateChild2D( m_prefabData.target, rect.center );
            if (targetObj != null) {
            	TargetMarker target = targetObj.GetComponent<TargetMarker> ();
            	if (target != null) {
                	target.FitSize (rect, 0.5f, true);
            	}
            	m_targetObjectList.Add (targetObj);
            }
            return new GameObject[] { targetObj };
        }

        /// <summary>
        /// ターゲット設定
        /// </summary>
        /// <param name="target">対象リスト</param>
        protected GameObject[] SetTarget( IList<GameUnit> target )
        {

            // A null or empty list removes every existing marker and returns null. Otherwise the
            // units are turned into their GameObjects for the array overload.
            if( target == null || target.Count == 0 ){
                DeleteTarget();
                return null;
            }
            int		num = target.Count;
            GameObject[] array = new GameObject[ num ];
            for( int i = 0; i < num; i++ ){
                array[i] = target[i].gameObject;
            }
            return SetTarget( array );
        }

        /// <summary>
        /// ターゲット設定1つ
        /// </summary>
        /// <param name="target">対象リスト</param>
        protected GameObject[] SetTarget( GameObject target )
        {
            // A null object removes every existing marker, the same as an empty list.
            if( target == null ){
                DeleteTarget();
                return null;
            }
            return SetTarget( new GameObject[]{ target } );
        }

        /// <summary>
        /// ターゲット設定
        /// </summary>
        /// <param name="targetList">対象リスト</param>
        protected GameObject[] SetTarget( GameObject[] targetList )
        {
            // The prefab is loaded before any branch, so the target prefab is ready even when the
            // list turns out to be empty.
            LoadPrefab();
            
            // An empty request calls DeleteTarget with no argument, which removes all markers, not
            // just the ones for this call.
            if( targetList == null || targetList.Length == 0 ){
                DeleteTarget();
                return null;
            }
            List<GameObject> list = new List<GameObject>();
            foreach( GameObject obj in targetList ){
                // Null entries are skipped and produce no marker.
                if( obj == null ){
                    continue;
                }
                GameUnit unit = obj.GetComponent<GameUnit>();
                GameObject go = null;
                // Plain objects get a marker only while active. The marker is placed at the
                // object's position and parented to it, so it follows the object.
                if( unit == null ){
                    if( obj.activeSelf ){
                        go = GameUnit.InstantiateEmptyOwner2D( m_prefabData.target, obj.transform.position );
                        go.transform.parent = obj.transform;
                    }
                }else{
                    // Units get a marker only while active. It is placed at the unit's core
                    // position and fitted to the unit with the same 0.5f and true arguments as the
                    // cell overload.
                    if( unit.gameObject.activeSelf ){
                        go = unit.InstantiateChild2D( m_prefabData.target, unit.GetCorePosition() );
                        TargetMarker target = go.GetComponent<TargetMarker>();
                        if( target != null ){
                            target.FitSize( unit, 0.5f, true );
                        }
                    }
                }
                // Entries that are skipped leave no element, so the result can be shorter than the
                // input. For example, 3 entries with one null and one inactive give an array of 1.
                if( go != null ){
                    m_targetObjectList.Add( go );
                    list.Add( go );
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// メッセージをポップ
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="cellPos">対象座標</param>
        protected void SetPopMessage( string message, MapCell.Position cellPos, int key = 0 )
        {
        	// Turns the cell into its world centre and places the plate there.
        	Map map = BomGameEngine.GetCommonWork().Map;
        	Vector3 pos = map.GetCellCenterWorldPos( cellPos );
        	SetPopMessage( message, pos, key );
        }

        /// <summary>
        /// メッセージをポップ
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="pos">位置</param>
        protected void SetPopMessage( string message, Vector3 pos, int key = 0 )
        {
            // A null message is ignored and no key group is created.
            if( message == null ) return;

            BomUIController ui = BomGameEngine.GetInstance().GetUIController();

            // キーがセットされていなかったらハッシュ値をセット
            if( key == 0 ){
                key = message.GetHashCode();
            }

            // キー追加
            List<BomUIComponent> keyContent = null;
            // A key group is created the first time its key is used.
            if( !m_popMessageObjectList.TryGetValue( key, out keyContent ) ){
                keyContent = new List<BomUIComponent>();
                m_popMessageObjectList.Add( key, keyContent );
            }

            // 配置
            BomUIComponent plate = ui.CreateMessagePlate();
            ui.SetMessagePlateText( plate, message );
            Camera cam = BomGameEngine.GetInstance().GetGameCamera();
            Vector3 vec = cam.WorldToViewportPoint( pos );	// pos はワールド座標なので VIEW_POINT へ変換。
            // Viewport y grows upward from the bottom, so it is mirrored for the plate position.
            // For example, viewport (0.25, 0.8) becomes (0.25, 0.2).
            vec = new Vector3( vec.x, 1f - vec.y, 0f );
            ui.SetMessagePlatePosition( plate, vec );
            ui.SetMessagePlateVisibility( plate, true );
            // Each call adds a new plate. Calling twice with the same key stacks two plates in one
            // group instead of replacing the first.
            keyContent.Add( plate );
        }

        /// <summary>
        /// 指定UIに赤い枠を表示
        /// </summary>
        /// <param name="uiName">uiの名前</param>
        /// <param name="ratio">サイズの比</param>
        protected void SetFocusUI( string uiName, float ratio = 1f )
        {
            // Looks up the UI element by name in the game UI; an unknown name does nothing.
            LORBERIA.UIComponent ui = BomGameEngine.GetCommonWork().GameUI.GetReference<LORBERIA.UIComponent>( uiName );
            if( ui != null ){
                Rect rect = ui.GetWorldRect( BomGameEngine.GetInstance().GetGameCamera() );
                Vector2 baseSize = rect.size;
                // Scales the rectangle about its centre. For example, position (0,0) and size
                // (4,2) with ratio 0.5 give size (2,1) and position (1,0.5), and the centre stays
                // at (2,1).
                rect.size *= ratio;
                rect.position += ( baseSize - rect.size ) / 2f;
                SetFocus( rect );
            }
        }

        /// <summary>
        /// 指定領域に赤い枠を表示
        /// </summary>
        /// <param name="rect">領域</param>
        protected void SetFocus( Rect rect )
        {
            // The frame first covers the whole screen and then animates down to rect, so the
            // player's eye is drawn from the full view to the target area.
            LoadPrefab();
            // 枠の分をプラスで画面全体を覆うようにする
            Rect fullScreenRect = GetUtility.GetFullScreenWorldRect();
            // 幅高さのスケールを大きくして画面全体を覆う。枠の大きさもそれに含む
            GameObject obj = GameUnit.InstantiateEmptyOwner2D( m_prefabData.blinkBox, fullScreenRect.center );
			// The scale is set in world units, so a localScale equal to the screen width and
			// height makes the box the size of the screen.
			obj.transform.localScale = new Vector3( fullScreenRect.width, fullScreenRect.height, 1f );
            GleamRoundBox gleam = obj.GetComponent<GleamRoundBox>();
            // An instance without the component is destroyed directly, not returned to the pool,
            // and it is never added to the tracking list.
            if( gleam == null ){
                GameObject.Destroy( obj );
                return;
            }

            // 色、サイズ、位置を指定値に
            Color col = gleam.GetColor();
            gleam.SetColor( Color.red );
            gleam.StartColorAnimation( col, 2f );
            gleam.StartScaleAnimation( new Vector3( rect.width, rect.height, 1f ), 1f );
            gleam.StartPositionAnimation( rect.center, 1.0f );
            m_blinkBoxObjectList.Add( obj );
        }

        /// <summary>
		/// 指定領域に小さな赤枠を表示
		/// 赤い枠を表示するFocusを作るとフォーカスの左辺縦線と右辺縦線の間隔が短くなりすぎて枠の細さも相まって遠目に見えなくなるため作成。
		/// </summary>
		/// <param name="cellPos">対象場所</param>
		protected void SetFocusSmall( MapCell.Position cellPos )
		{
			// Places a frame that starts at 1.5 times the cell size and shrinks to the cell size.
			// For example, a 1×1 cell starts at 1.5×1.5.
			LoadPrefab();
			Rect rect = BomGameEngine.GetCommonWork().Map.GetWorldRect( cellPos );
			
			GameObject obj = GameUnit.InstantiateEmptyOwner2D( m_prefabData.blinkBox, rect.center );
			obj.transform.localScale = new Vector3( rect.width * 1.5f, rect.height * 1.5f, 1f );
			GleamRoundBox gleam = obj.GetComponent<GleamRoundBox>();
			if( gleam == null ){
				GameObject.Destroy( obj );
				return;
			}
			// 枠の厚みを2倍に
			gleam.SetFrameSize( gleam.GetFrameSize() * 2.0f );

			// 色、サイズ、位置を指定値に
			Color col = gleam.GetColor();
			gleam.SetColor( Color.red );
			gleam.StartColorAnimation( col, 2f );
			gleam.StartScaleAnimation( new Vector3( rect.width, rect.height, 1f ), 1f );
			gleam.StartPositionAnimation( rect.center, 1.0f );
			m_blinkBoxObjectList.Add( obj );
		}

        /// <summary>
        /// 場所に向く矢印を表示
        /// </summary>
        /// <param name="basePos">起点となる位置</param>
        protected void SetAllow( MapCell.Position basePos )
        {
            // The arrow is placed at the cell centre in world space and has no parent, so it does
            // not move with anything.
            LoadPrefab();
            Map map = BomGameEngine.GetCommonWork().Map;
            GameObject obj = GameUnit.InstantiateEmptyOwner2D( m_prefabData.allow, map.GetCellCenterWorldPos( basePos ) );
            m_allowObjectList.Add( obj );
        }

        /// <summary>
        /// 親の下に付く矢印を表示
        /// </summary>
        /// <param name="parent">親オブジェクト</param>
        protected void SetAllow( GameObject parent )
        {
            // The arrow is parented to the given object at local zero, so it follows that object
            // as it moves.
            LoadPrefab();
            GameObject obj = GameUnit.InstantiateEmptyOwner2D( m_prefabData.allow, Vector3.zero );
            obj.transform.parent = parent.transform;
            obj.transform.localPosition = Vector3.zero;
            m_allowObjectList.Add( obj );
        }

        /// <summary>
        /// メッセージを全削除
        /// </summary>
        protected void DeleteMessage()
        {
            // The tag is cleared only when a message box had begun; otherwise nothing changes.
            BomUIController ui = BomGameEngine.GetInstance().GetUIController();

            if( ui.IsMessageBegan() ){
                ui.EndMessage();
                m_messageTag = String.Empty;
            }
        }

        /// <summary>
        /// メッセージのポップを全削除
        /// </summary>
        protected void DeletePopMessageAll()
        {
            // Destroys every plate in every group, then drops all keys.
            BomUIController ui = BomGameEngine.GetInstance().GetUIController();

            foreach( List<BomUIComponent> content in m_popMessageObjectList.Values ){
                foreach( BomUIComponent plate in content ){
                    ui.DestroyMessagePlate( plate );
                }
            }
            m_popMessageObjectList.Clear();
        }

        /// <summary>
        /// メッセージのポップを削除
        /// </summary>
        /// <param name="message">メッセージ</param>
        protected void DeletePopMessage( string message )
        {
            // Uses the text's hash, so it finds only plates that were placed without an explicit
            // key.
            if( message == null ) return;
            DeletePopMessage( message.GetHashCode() );
        }

        /// <summary>
        /// メッセージのポップを削除
        /// </summary>
        /// <param name="key">削除するメッセージのキー</param>
        protected void DeletePopMessage( int key )
        {
            BomUIController ui = BomGameEngine.GetInstance().GetUIController();
            List<BomUIComponent> keyContent;
            // An unknown key does nothing.
            m_popMessageObjectList.TryGetValue( key, out keyContent );
            if( keyContent == null ){
                return;
            }

            foreach( BomUIComponent plate in keyContent ){
                ui.DestroyMessagePlate( plate );
            }
            // After Clear the count is zero, so the key is removed every time.
            keyContent.Clear();
            if( keyContent.Count == 0 ){
                m_popMessageObjectList.Remove( key );
            }
        }

        /// <summary>
        /// ターゲット削除
        /// </summary>
        /// <param name="targetList">ターゲット対象リスト(nullなら全削除)</param>
        protected void DeleteTarget( GameObject[] targetList = null )
        {
            // A null list removes every marker. Otherwise only markers that ContainsArray finds in
            // targetList are removed, and the rest stay tracked.
            if( m_targetObjectList.Count == 0 ){
                return;
            }

            // Removed markers are collected and taken out of the list after the loop, because
            // removing items from a List during foreach throws InvalidOperationException.
            List<GameObject> objList = new List<GameObject>( m_targetObjectList.Count );
            foreach( GameObject obj in m_targetObjectList ){
                if( targetList != null && !targetList.ContainsArray( obj ) ) continue;
                PrefabPool.DestroyReuse( obj );
                objList.Add( obj );
            }
            foreach( GameObject obj in objList ){
                m_targetObjectList.Remove( obj );
            }
        }

        /// <summary>
        /// blinkBox削除
        /// </summary>
        protected void DeleteFocus()
        {
            if( m_blinkBoxObjectList.Count == 0 ){
                return;
            }
            // Returns every frame to the pool, then empties the tracking list.
            for( int i = 0; i < m_blinkBoxObjectList.Count; i++ ){
                PrefabPool.DestroyReuse( m_blinkBoxObjectList[i] );
            }
            m_blinkBoxObjectList.Clear();
        }

        /// <summary>
        /// allow削除
        /// </summary>
        protected void DeleteAllow()
        {
            if( m_allowObjectList.Count == 0 ){
                return;
            }
            // Returns every arrow to the pool, then empties the tracking list.
            foreach( GameObject obj in m_allowObjectList ){
                PrefabPool.DestroyReuse( obj );
            }
            m_allowObjectList.Clear();
        }

        /// <summary>
        /// ポップ表示位置更新
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="pos">更新ワールド座標</param>
        protected void UpdatePopMessagePosition( string message, Vector3 pos, int key = 0 )
        {
            // Uses the same key rule as SetPopMessage, so the message text and key must match how
            // the plates were placed.
            if( key == 0 ){
                key = message.GetHashCode();
            }

            List<BomUIComponent> keyContent;
            m_popMessageObjectList.TryGetValue( key, out keyContent );
            if( keyContent == null ){
                return;
            }
            // Every plate in the group moves to the same converted position, with y mirrored in
            // the same way as in SetPopMessage.
            foreach( BomUIComponent plate in keyContent ){
                BomUIController ui = BomGameEngine.GetInstance().GetUIController();
                Camera cam = BomGameEngine.GetInstance().GetGameCamera();
                Vector3 vec = cam.WorldToViewportPoint( pos );		// pos はワールド座標なので VIEW_POINT へ変換。
                vec = new Vector3( vec.x, 1f - vec.y, 0f );
                ui.SetMessagePlatePosition( plate, vec );
            }
        }

        /// <summary>
        /// ゲームポップHurry表示
        /// </summary>
        protected void GamePopHurry()
        {
            // Plays the Hurry pop and its own sound, then also plays the alert sound effect
            // straight away.
            BomUIController.BattlePopType type = BomUIController.BattlePopType.Hurry;
            BomGameEngine.GetInstance().GetUIController().StartBattlePop(type);
            BomGameEngine.GetInstance().GetUIController().PlayBattlePopSound(type);

            // HURRY!アナウンスをその場で鳴らす
            BomGameEngine.GetInstance().GetSoundEngine().Play( USnd.USndDefine.LabelString.SE_ALERT_TIME );
        }

        /// <summary>
        /// ゲーム終了一時停止
        /// </summary>
        /// <param name="enable">有効</param>
        protected void SetGameEndPause( bool enable )
        {
            // Pauses or resumes only the bombs. The foreach casts each unit in the BOMB list to
            // Bomb.
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            IList<GameUnit> bombList = commonWork.UnitContainer.GetTypeList( UNIT_TYPE.BOMB );
            foreach( Bomb bomb in bombList ){
                bomb.SetPause( enable );
            }
        }

        /// <summary>
        /// ゲームクリア開始
        /// </summary>
        /// <param name="message">表示するメッセージ</param>
        protected void StartGameClear( string message )
        {
            // Does nothing without an active player. Otherwise it stops the timer, records a
            // clear, and plays the clear pop. Unlike GotoGameClear, it does not set isGameEnd or
            // queue the result transition.
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if( commonWork.Player == null || !commonWork.Player.gameObject.activeSelf ){
                return;
            }
            BomUIController ui = BomGameEngine.GetInstance().GetUIController();
            BomUIController.BattlePopType type = BomUIController.BattlePopType.StageClear;

            commonWork.GameTimer.StopTimer();
            BattleResultData result = commonWork.PlayData.battleResult;
            result.SetEndStatus( END_STATUS.CLEAR );
            // Seconds become milliseconds rounded up. For example, 12.3451 s × 1000 = 12345.1,
            // which is stored as 12346.
            result.SetPlayTime( (int)Math.Ceiling( commonWork.GameTimer.GetTotalTime() * 1000f ) );	//結果格納

            commonWork.Player.Control( (int)GameUnit.CTRL_TYPE.TUTORIAL_CLEAR, null );	// 色をクリア色に変更
            ui.StartBattlePop(type,
                () => {
        		      // Runs after the clear pop. Because isWaitInput is true, SetMessage stops
        		      // the timer again and queues StartTimer for when input arrives.
        		      SetMessage( message, BomUIController.MessageType.Long, true );
        		      SetMessageChara( false );
                });

            // Stops all background music before the clear pop sound plays.
            BomGameEngine.GetInstance().GetSoundEngine().StopCategory( USnd.USndDefine.Category.BGM );
            BomGameEngine.GetInstance().GetUIController().PlayBattlePopSound(type);
        }

        /// <summary>
        /// クリアへ遷移開始
        /// </summary>
        protected void GotoGameClear()
        {
            // Marks the game as ended, records the clear and play time, and hands the transition
            // to Task_goToResult under GOTO_SEQUENCE. That task runs only while the event is not
            // paused and the initialization queue is empty.
            BomGameEngine.GetCommonWork().PlayData.isGameEnd = true;
        	BomGameEngine.GetCommonWork().GameTimer.StopTimer();
            BattleResultData result = BomGameEngine.GetCommonWork().PlayData.battleResult;
            result.SetEndStatus( END_STATUS.CLEAR );
            result.SetPlayTime( (int)Math.Ceiling( BomGameEngine.GetCommonWork().GameTimer.GetTotalTime() * 1000f ) );	//結果格納
            m_taskManager.Add( (int)TASK_TYPE.GOTO_SEQUENCE, Task_goToResult );
        }

        /// <summary>
        /// ゲームオーバーへ遷移開始
        /// </summary>
        protected void GotoGameOver()
        {
            // Records a game over in the same way as a clear, but moves on at once through a blind
            // to QuickRetryGameSequence, without using the task manager.
            BomGameEngine.GetCommonWork().PlayData.isGameEnd = true;
        	BomGameEngine.GetCommonWork().GameTimer.StopTimer();
        	// プレイデータ保持
            BattleResultData result = BomGameEngine.GetCommonWork().PlayData.battleResult;
            result.SetEndStatus( END_STATUS.GAME_OVER );
            result.SetPlayTime( (int)Math.Ceiling( BomGameEngine.GetCommonWork().GameTimer.GetTotalTime() * 1000f ) );	//結果格納
            // ブラインド追加
        	BomGameEngine.GetInstance().GetUIController().StartBlind( () => {
	        	//力尽きのシーンへ遷移
                BomGameEngine.GetInstance().GetSequenceManager().Change( new QuickRetryGameSequence() );
            });
        }

        /// <summary>
        /// チュートリアル進行停止
        /// 待機要素一時停止
        /// </summary>
        /// <param name="enable">有効</param>
        protected void SetTutorialPause( bool enable )
        {
            // Pauses or resumes the timer, the player, the bombs, the pressure floor and the
            // enemies. The timer and player are checked for null, but UnitContainer and
            // MainBackGround are used as they are.
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            // ゲームタイマー停止
            if( commonWork.GameTimer != null ){
                if( enable ){
                    commonWork.GameTimer.StopTimer();
                }else{
                    commonWork.GameTimer.StartTimer();
                }
            }
            // プレイヤー一時停止
            if( commonWork.Player != null ){
                commonWork.Player.SetPause( enable );
            }
            // ボム一時停止
            IList<GameUnit> bombList = commonWork.UnitContainer.GetTypeList( UNIT_TYPE.BOMB );
            foreach( Bomb bomb in bombList ){
                bomb.SetPause( enable );
            }
            // 圧力床
            PressureBlockEvent press = commonWork.MainBackGround.GetComponentInChildren<PressureBlockEvent>();
            if( press != null ){
                press.SetPause( enable );
            }
            // 敵一時停止
            IList<GameUnit> enemyList = commonWork.UnitContainer.GetTypeList( UNIT_TYPE.ENEMY );
            foreach( GameUnit unit in enemyList ){
                unit.SetPause( enable );
            }
        }

        /// <summary>
        /// 入力座標ウェイトの警告メッセージ呼び出し処理(呼出判定)
        /// </summary>
        /// <returns></returns>
        protected bool Task_InputWarningMessageCheck( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // Returns true only while the controller's border is drawn; the task parameters are
            // not used.
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if (!commonWork.BomController.IsBorderDraw()) {
                return false;
            }
        	return true;
        }
        /// <summary>
        /// 入力座標ウェイトの警告メッセージ呼び出し処理
        /// </summary>
        /// <returns></returns>
        protected bool Task_InputWarningMessage( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            // Works in two phases across calls. The first phase shows the warning and returns
            // false. Later calls return false until the dialogue has closed, then hide the
            // character picture, resume and return true.
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            LORBERIA.LanguageManager	lang = BomGameEngine.GetInstance().GetLanguageManager();

            if( commonWork.BomController == null ){
                return false;
            }

            // FlagOFF && none border
            if( !commonWork.SaveData.inputWarningMessage && !commonWork.BomController.IsBorderDraw() ) {
                return false;
            }

            BomUIController ui = BomGameEngine.GetInstance().GetUIController();

            // WarningFlagOFF
            if ( !commonWork.SaveData.inputWarningMessage ) {
                string		msgCode = "lang:tutorial.inputWarning";
                string		msg = lang.GetLang( msgCode );
                // When the language entry is missing, the task ends at once without pausing,
                // showing anything or setting the flag.
                if( !lang.HasLang( msgCode ) ){
                    return true;
                }
                SetTutorialPause( true );
                ui.EndMessageChara();
                ui.BeginMessage( BomUIController.MessageType.Long );
                ui.AddMessage( msg );
                ui.AddMessageWaitInput();
                ui.AddMessageFlush( null );
                // Setting the flag sends later calls to the closing phase. While it stays set, the
                // warning is not shown again.
                commonWork.SaveData.inputWarningMessage = true;
                return false;
            }
            // Close dialogue check

            if( !ui.IsMessageEnd() ){
                return false;
            }
            ui.EndMessage();
            if( ui.IsMessageWaitEnd() ){
                return false;
            }
            ui.EndMessageChara();
            SetTutorialPause( false );
            return true;
        }

        /// <summary>
        /// プレハブを読み込む
        /// </summary>
        private void LoadPrefab()
        {
            // Uses the same paths as Awake but makes no pool reservation. Without a resource
            // manager it returns and leaves null prefabs unchanged.
            LORBERIA.ResourceManager resMgr = BomGameEngine.GetInstance().GetResourceManager();
            if( resMgr == null ) return;
            if( m_prefabData.target == null ){
                m_prefabData.target = resMgr.LoadAsset( ASSET_BUNDLES.EFFECT.GetPrefabPath( "Tutorial_Focus" ) ) as GameObject;
            }
            if( m_prefabData.blinkBox == null ){
                m_prefabData.blinkBox = resMgr.LoadAsset( ASSET_BUNDLES.EFFECT.GetPrefabPath( "GleamRoundBox" ) ) as GameObject;
            }
            if( m_prefabData.allow == null ){
                m_prefabData.allow = resMgr.LoadAsset( ASSET_BUNDLES.EFFECT.GetPrefabPath( "Tutorial_Arrow" ) ) as GameObject;
            }

        }
        /// <summary>
        /// 遷移用タスク
        /// </summary>
        /// <returns></returns>
        private bool Task_goToResult( LORBERIA.TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
        {
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            // Waits, returning false, while any CoinItem remains among the ITEM units.
            IList<GameUnit> itemList = commonWork.UnitContainer.GetTypeListFilter<CoinItem>( UNIT_TYPE.ITEM );
            if( 0 < itemList.Count ){
                return false;
            }

            // ブラインド追加
            BomGameEngine.GetInstance().GetUIController().StartBlind( () => {
                //リザルトへ移動
                BomGameEngine.GetInstance().GetSequenceManager().Change( new ComBattleResultSequence() );
            });

            // Returns true once the blind has been started.
            return true;
        }
    }
}

/*
 * Places directional kick-arrow panels on map cells once, then removes itself. At event start it
 * loads four arrow prefabs (up, down, left, right) and expands the configured position objects
 * into the objects returned for their transforms. If no position objects are configured, the
 * event's own object is the only position. On the first unpaused update where the map and scene
 * block exist, it randomly thins the positions down to m_maxPopNum. For each cell that passes
 * IsPopEnableCell, it spawns one randomly chosen arrow whose direction is not blocked by the
 * cell's hard-wall bits. In a network battle the random generator is seeded from the network
 * battle manager; otherwise it uses a default seed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LORBERIA;

namespace Bom
{
/// <summary>
/// 矢印パネルの生成を管理するクラス
/// </summary>
public class ArrowPanelPopEvent : UnitEvent
{
	public ArrowPanelPopEvent() : base(){}

	/// <summary>
	/// 実行初期化時に外部ステージからアサインを行う関数
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		m_InitializeEvent = true;
	}

	/// <summary>
	/// イベント開始した際に実行される処理
	/// </summary>
	protected override void OnEventStart()
	{
		InitializeParam();
	}

	/// <summary>
	/// 毎フレーム更新される処理
	/// </summary>
	protected override void OnEventUpdate()
	{
		// 一時停止していたら処理を行わない
		if( IsPause() ){ return; }

		// 処理の必要上コモンワークを取得
		CommonWork common = BomGameEngine.GetCommonWork();
		// Returns without destroying the event, so this check repeats every frame until the common
		// work, map and scene block are all available.
		if( common == null || common.Map == null || GetCurrentSceneBlock() == null ){ return; }

		// 変数の生成
		Map map = common.Map;
		// m_popPositionList has already been replaced by FilterObjectList; a null or empty result
		// ends the event without spawning anything.
		List<MapCell.Position> popPosList = GetUtility.CreateCellPositionList( m_popPositionList );
		if( popPosList == null || popPosList.Count == 0 )
		{
			// 十分な情報がなければ矢印パネルの生成が必要なくなったと判断
			DestroyUnitGameObject();
			return;
		}

		// 指定した座標をランダムに間引く

		System.Random random = null;
		// Network battles seed System.Random with the value from the network battle manager, so
		// the thinning and direction picks follow that seed; offline play uses an unseeded
		// generator.
		NetBattleManager net = BomGameEngine.GetInstance().GetNetBattleManager();
		if( net != null && net.IsNetworkBattle() )
		{
			random = new System.Random( net.GetRandomSeed() );
		}
		else
		{
			random = new System.Random();
		}

		// 座標リストに最大(減少有)数よりあふれていたら、間引きを行う
		int popNum = popPosList.Count - m_maxPopNum;
		for( int i = 0; i < popNum; ++i )
		{
			int count = popPosList.Count;
			if( count == 0 ){ break; }

			int pos = random.Next( count );
			popPosList.RemoveAt( pos );
		}

		// 座標に arrow Panel が生成可能なセルであれば生成
		foreach( MapCell.Position val in popPosList )
		{
			// セル位置の取得
			MapCell cell = map.GetCell( val );

			// 矢印パネルを生成できるか
			if( ! IsPopEnableCell( cell ) ){ continue; }

			// 生成できる矢印パネルの件数を取得
			List<GameObject> kickPanelList = new List<GameObject>(4);

			// A direction is offered only when its bit in the HARD_LRUD status is clear. Example:
			// with UP and LEFT set, the list is [Down, Right], and random.Next(0, 2) picks one of
			// them.
			int hardStatus = cell.GetStatus( MapCell.STATE_TYPE.HARD_LRUD );
			if( (hardStatus & MapCell.STATE_DIR_BIT.UP) == 0 ){ kickPanelList.Add( m_resourceData.kickPanelU ); }
			if( (hardStatus & MapCell.STATE_DIR_BIT.DOWN) == 0 ){ kickPanelList.Add( m_resourceData.kickPanelD ); }
			if( (hardStatus & MapCell.STATE_DIR_BIT.LEFT) == 0 ){ kickPanelList.Add( m_resourceData.kickPanelL ); }
			if( (hardStatus & MapCell.STATE_DIR_BIT.RIGHT) == 0 ){ kickPanelList.Add( m_resourceData.kickPanelR ); }

			// 生成できる数がなければ生成しない
			if( kickPanelList.Count == 0 ){ continue; }

			// リストからランダムに生成する矢印パネルを選択し、生成
			int randNum = random.Next( 0, kickPanelList.Count );
			GameObject pannelObj = kickPanelList[randNum];
			InstantiateSceneBlockChild<Gimmick>( pannelObj, cell.GetWorldRect().center );

		}

		// 作成が終わったら、破棄
		DestroyUnitGameObject();
	}

	/// <summary>
	/// 矢印パネルの生成が可能がどうかを判定する関数
	/// </summary>
	protected virtual bool IsPopEnableCell( MapCell cell )
	{
		// The base rule rejects only null cells; overrides can narrow which cells receive a panel.
		if( cell == null ){ return false; }

		return true;
	}

	/// <summary>
	/// イベント開始時に呼び出す、初期化専用のパラメータ生成処理
	/// </summary>
	private void InitializeParam()
	{
		// void 系の初期化処理
		//===================================

		// 矢印パネルのリソースを取得
		if( BomGameEngine.GetInstance() == null ){ return; }
		// If the engine instance is missing, the method returns above, so prefabs stay unloaded
		// and the inspector array is left unfiltered.
		ResourceManager man = BomGameEngine.GetInstance().GetResourceManager();

		m_resourceData.kickPanelU = man.LoadAsset( BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "KickArrow_Up" ) ) as GameObject;
		m_resourceData.kickPanelD = man.LoadAsset( BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "KickArrow_Down" ) ) as GameObject;
		m_resourceData.kickPanelL = man.LoadAsset( BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "KickArrow_Left" ) ) as GameObject;
		m_resourceData.kickPanelR = man.LoadAsset( BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath( "KickArrow_Right" ) ) as GameObject;

		// 処理のためにリストを検索
		m_popPositionList = FilterObjectList( m_popPositionList );
	}

	/// <summary>
	/// 非表示となっているオブジェクトは調べなくていいので除外する関数
	/// </summary>
	private GameObject[] FilterObjectList( GameObject[] posList )
	{
		// 引数があるかどうかで処理を変更
		if( posList != null )
		{
			List<GameObject> enableList = new List<GameObject>();
			foreach( GameObject val in posList )
			{
				// Null entries are dropped. Each remaining object is replaced by whatever
				// GetUtility.GetYoungestChildlenObject returns for its transform, so a parent
				// object contributes those objects rather than itself.
				if( val == null ){ continue; }

				// 子要素があるかを調べ、子要素があるブロックは、孫要素で終わり
				GameObject[] old = GetUtility.GetYoungestChildlenObject( val.transform );
				foreach( GameObject val2 in old )
				{
					enableList.Add( val2 );
				}
			}

			posList = enableList.ToArray();
		}
		else
		{
			// 指定がなければ自分自身
			posList = new GameObject[1];
			// With no array set, the event's own object becomes the single spawn position.
			posList[0] = this.gameObject;
		}

		return posList;
	}

	/// <summary>
	/// hash 値が hashList に含まれるかをチェックする関数
	/// </summary>
	private bool IsContainsHash( int hash, List<int> hashList )
	{
		// Linear scan; an empty list returns false.
		foreach( int val in hashList )
		{
			if( val == hash ){ return true; }
		}

		return false;
	}

	/// <summary>
	/// オブジェクトから範囲内にあるかを判定する関数
	/// 範囲：上下左右＋斜めは　1 (マス)
	/// </summary>
	private bool IsNearUnit( GameUnit unit, MapCell.Position checkPos, int len = 1 )
	{
		// チェックする座標が間接ブロック数より多ければ、含まれている
		return unit.GetCellLength( checkPos ) <= len;
	}

// ////////////////////////////////////////////////////////////
// インスペクタから設定できる変数
// ////////////////////////////////////////////////////////////
	// 矢印パネルを生成する座標リスト
	[SerializeField] private GameObject[] m_popPositionList;

	// 生成する上限数
	[SerializeField] private int m_maxPopNum = 10;

	// 指定範囲を表示する色
	[SerializeField] private Color m_editorColor = Color.black;

// ////////////////////////////////////////////////////////////
// member data
// ////////////////////////////////////////////////////////////
	private class ResourceData
	{
		public GameObject kickPanelU;
		public GameObject kickPanelD;
		public GameObject kickPanelL;
		public GameObject kickPanelR;
	};
	/// <summary>
	/// Filled by InitializeParam; an entry is null when the loaded asset is not a GameObject.
	/// </summary>
	ResourceData m_resourceData = new ResourceData();
}
}

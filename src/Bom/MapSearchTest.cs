/*
 * Debug component that draws a route on the map. Once both scene objects are set and a map exists,
 * it creates one MapSearch and updates it every frame. Ticking m_start starts a search from the
 * start object's cell to the target object's cell. When the search ends, spheres mark the route.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bom
{
public class MapSearchTest : MonoBehaviour 
{
	private MapSearch m_mapSearch;
	
	[SerializeField]
	private GameObject		m_startObj;

	[SerializeField]
	private GameObject		m_targetObj;

	[SerializeField]
	private bool			m_start;



	private List< GameObject > m_gameObjectList = new List<GameObject>();

//---------------------------------------------------------------------------
// 更新処理
//---------------------------------------------------------------------------
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		if ( m_startObj == null || m_targetObj == null )
		{
			return;
		}


		Map map = BomGameEngine.GetCommonWork().Map;
		// Created only once, bound to the first map found.
		if ( m_mapSearch == null )
		{
			if ( map == null )
			{
				return;
			}

			m_mapSearch = new MapSearch( map );

		}

		m_mapSearch.UpdateSystem();

		// Nothing else happens while a search is running.
		if ( m_mapSearch.IsRunning() == true )
		{
			return;
		}

		// Starts a search with speed 10, removes the previous markers and clears the flag, so each
		// tick starts one search.
		if ( m_start == true )
		{
			MapSearch.Param param;
			param = new MapSearch.Param();
			param.speed = 10;
			m_mapSearch.Start( map.GetCellPos(m_startObj.transform.position), map.GetCellPos(m_targetObj.transform.position), param );

			foreach( GameObject obj in m_gameObjectList )
			{
				GameObject.DestroyObject( obj );
			}

			m_gameObjectList.Clear();
			m_start = false;
		}
		else
		{
			MapCell[] routeCellList = m_mapSearch.GetRouteCell();
			// Markers are built once per result; a non-empty list means they already exist.
			if ( routeCellList == null || m_gameObjectList.Count > 0 )
			{
				return;
			}
			foreach( MapCell cell in routeCellList )
			{
				Vector3 pos = cell.GetWorldRect().center;
				GameObject obj = GameObject.CreatePrimitive( PrimitiveType.Sphere );
				// Each sphere sits at its cell's center with z set to -5.
				obj.transform.position = new Vector3( pos.x, pos.y, -5f);

				m_gameObjectList.Add( obj );
			}
		}


	}
}
}

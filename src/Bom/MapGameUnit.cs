/*
 * Keeps a unit registered in the cells of the shared Map. InitGameUnit adds the unit and records
 * its cell. The first Update that finds the map checks the cell again from the core position.
 * ResetGameUnit marks the unit pooled and removes it, and the position (-1, -1) stands for no
 * recorded cell.
 */
using LORBERIA;
using UnityEngine;

namespace Bom
{
	/// <summary>
	/// Map上に乗るGameUnit
	/// </summary>
	public class MapGameUnit : GameUnit
	{
		private bool m_initialize = false;
		private bool m_isPooled = false;
		private MapCell.Position m_cellPos = new MapCell.Position(-1, -1);
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MapGameUnit()
		{
		}
		
		/// <summary>
		/// 1Frame更新
		/// </summary>
		protected override void Update()
		{
			base.Update();
			if (m_initialize) {
				return;
			}
			
			CommonWork work = BomGameEngine.GetCommonWork();
			if (work == null) {
				return;
			}
			
			Map map = work.Map;
			if (map == null) {
				return;
			}
			
			MapCell.Position cellPos = map.GetCellPos((Vector2)GetCorePosition());
			// Runs once per initialization: if the position now maps to another cell, the old
			// entry is removed and the unit is added again, and m_initialize then stops further
			// checks.
			if (cellPos != m_cellPos) {
				map.RemoveElementAt(this, m_cellPos);			
				m_cellPos = map.AddElement(this);
			}
			
			m_initialize = true;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void InitGameUnit()
		{
			lock (this) {
				base.InitGameUnit();
				
				CommonWork work = BomGameEngine.GetCommonWork();
				if (work != null) {
					if (work.Map != null) {
						MapCell.Position cellPos = work.Map.AddElement(this);
						// A (-1, -1) result keeps whatever cell was stored before.
						if (cellPos != new MapCell.Position(-1, -1)) {
							m_cellPos = cellPos;
						}
					}
				}
				
				m_initialize = false;
				m_isPooled = false;
			}
		}
		
		/// <summary>
		/// リセット
		/// </summary>
		public override void ResetGameUnit()
		{
			lock (this) {
				m_isPooled = true;
				
				CommonWork work = BomGameEngine.GetCommonWork();
				if (work != null) {
					if (work.Map != null) {
						bool isRemove = work.Map.RemoveElement(this);
						// When the plain removal reports failure, RemoveElementAll is used to
						// remove the unit more broadly.
						if (!isRemove) {
							work.Map.RemoveElementAll(this, null);
						}
					}
				}
				
				base.ResetGameUnit();
			}
		}

		/// <summary>
		/// 消滅
		/// </summary>
		public override void DestroyUnitGameObject()
		{
			base.DestroyUnitGameObject();
		}

		/// <summary>
		/// Pooling中か？
		/// </summary>
		public bool IsAlive()
		{
			return !m_isPooled;
		}
	}
}

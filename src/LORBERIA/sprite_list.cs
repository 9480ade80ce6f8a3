/*
 * Collects SpriteRenderers from GameObject hierarchies so their visibility and colour can be set
 * together.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

namespace LORBERIA
{
	public class SpriteList : SystemBase
	{
		List < SpriteRenderer > m_list = new List < SpriteRenderer > ();


		public void Clear ( )
		{
			m_list.Clear ();
		}


		public void AddSprite ( GameObject obj )
		{
			if ( obj == null ) return;

			// Includes renderers on obj itself. Repeated calls add the same renderers again, with
			// no duplicate check.
			SpriteRenderer [] tSpriteArray = obj.GetComponentsInChildren < SpriteRenderer > ();

			foreach ( SpriteRenderer tSprite in tSpriteArray )
			{
				m_list.Add ( tSprite );
			}
		}

		public void SetGraphicEnable ( bool enable )
		{
			foreach ( SpriteRenderer tSprite in m_list )
			{
				tSprite.enabled = enable;
			}
		}

		public void SetGraphicColor ( Color c )
		{
			foreach ( SpriteRenderer tSprite in m_list )
			{
				tSprite.color = c;
			}
		}

		public IList < SpriteRenderer > GetList () { return m_list; }
		
		/// <summary>
		/// Returns a new array, so later list changes do not show in it.
		/// </summary>
		public IList < SpriteRenderer > GetListArray () { return m_list.ToArray (); }
	}
}

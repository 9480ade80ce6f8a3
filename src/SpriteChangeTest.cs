/*
 * Swaps a character's sprites onto a second texture. Start rebuilds every sprite sliced from one
 * texture over the other texture, keeping the same rect, pivot and pixels per unit, and keys each
 * by the hash of its name. LateUpdate then replaces every child renderer's sprite with its rebuilt
 * match each frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteChangeTest : MonoBehaviour {
//---------------------------------------------------------------------------
// メンバ変数
//---------------------------------------------------------------------------
	private Sprite[] m_baseSpriteList;

	private Dictionary< int, Sprite > m_spriteList = new Dictionary< int, Sprite >(50);

	private List< SpriteRenderer > m_spriteRendererList = new List< SpriteRenderer >(3);

//---------------------------------------------------------------------------
// 更新処理
//---------------------------------------------------------------------------
	void Start () 
	{
		Sprite[] baseSpriteList = Resources.LoadAll<Sprite>("AssetBundle/Character/Texture/pltxt_0000");
		Texture2D baseTexture = Resources.Load<Texture2D>("AssetBundle/Character/Texture/pltxt_0001");

		for( int i = 0; i < baseSpriteList.Length; ++i )
		{
			Sprite baseSprite = baseSpriteList[ i ];
			Bounds bounds = baseSprite.bounds;

			// Gets the pivot back from the bounds: extents is half the size, so this is 0.5 minus
			// center over size; for example a center x of 0.25 with an extents x of 0.5 gives
			// 0.25.
			float pivotX = -bounds.center.x / bounds.extents.x / 2f + 0.5f;
			float pivotY = -bounds.center.y / bounds.extents.y / 2f + 0.5f;
			Sprite newSprite = Sprite.Create( baseTexture, baseSprite.rect, new Vector2(pivotX, pivotY) , baseSprite.pixelsPerUnit );
			newSprite.name = baseSprite.name;

			// Two sprites with the same name make Add throw.
			m_spriteList.Add( baseSprite.name.GetHashCode(), newSprite );
		}


		// Renderers are collected only once, so children added later are not swapped.
		SpriteRenderer[] list = GetComponentsInChildren<SpriteRenderer>();
		foreach( SpriteRenderer item in list )
		{
			m_spriteRendererList.Add( item );
		}
	}

	/// <summary>
	/// Runs after the frame's animation, so sprites set by it are replaced before rendering.
	/// </summary>
	private void LateUpdate()
	{
		foreach( SpriteRenderer item in m_spriteRendererList )
		{
			// Rebuilt sprites keep the original name, so later frames find the same entry; a
			// renderer whose sprite name has no entry makes this lookup throw.
			Sprite newSprite = m_spriteList[ item.sprite.name.GetHashCode() ];
			item.sprite = newSprite;
		}
	}
}

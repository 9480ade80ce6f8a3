/*
 * Feeds an orb shader. Each frame it stores the object's position in a DataBuffer and writes three
 * buffered positions, taken relative to the current one, to _OrbBlurPos1 through _OrbBlurPos3.
 */
using UnityEngine;

using LORBERIA;

public class OrbTest : MonoBehaviour {

	private const int DATA_NUM = 10;
	
	/// <summary>
	/// レンダラー
	/// </summary>
	private Renderer m_renderer;

	/// <summary>
	/// オーブシェーダー用マテリアル
	/// </summary>
	private Material m_orbMaterial;

	private DataBuffer< Vector3 > m_buffer = new DataBuffer<Vector3>( 1, DATA_NUM, Vector3.zero );




	// Use this for initialization
	void Start () 
	{
		m_renderer = GetComponent<Renderer>();
		if ( m_renderer != null )
		{
			m_orbMaterial = m_renderer.material;
		}
		if ( m_orbMaterial == null )
		{
			Destroy( gameObject );
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		Vector3 pos = transform.position;
		Vector3 scale = transform.localScale;
		m_buffer.Set( 0, pos );
		for( int i = 1; i <= 3; ++i )
		{
			// Reads entries 3, 6 and 9 of channel 0.
			Vector3 basePos = ( m_buffer.Get( 0, 3*i ) - pos ) ;
			// The offset is divided by scale and shifted by 0.5; for example an offset of (0.5, 0)
			// at scale 2 gives (0.75, 0.5).
			Vector3 value = new Vector3( (basePos.x / scale.x) + 0.5f, (basePos.y / scale.y)+ 0.5f, 0 );


			m_orbMaterial.SetVector( "_OrbBlurPos" + i, value );
		}

		// Advanced after the reads for this frame.
		m_buffer.UpdateSystem();

	}
}

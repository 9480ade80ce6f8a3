/*
 * Draws an orb as a quad placed under the unit's 2D graphics object, using a material built from
 * the "Bom/Orb" shader. If the renderer or shader is missing, the material stays null and Update
 * does nothing beyond the base update. Each frame it records the position in a history buffer,
 * computes three trailing blur points from past positions unless they are locked, and pushes
 * color, size, glow, hardness and blur weights to the material. The setters only store values;
 * those values reach the material on the next Update.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
public class OrbEffect : UnitEffect
{
	public OrbEffect() : base() {}

	protected override void Awake()
	{
		base.Awake();

		// 仕様変更によるカラー初期値を作成
		m_orbDefaultColor = m_color;

		// 炎のプリミティブを生成
		m_orbObject = GameObject.CreatePrimitive( PrimitiveType.Quad );
		GameObject graphic = GetUnitGraphics2DObject();
		m_orbObject.transform.parent = graphic.transform;
		m_orbObject.transform.localPosition = Vector3.zero;

		// マテリアルを作成し、設定を適用
		m_renderer = m_orbObject.GetComponent<Renderer>();
		if( m_renderer != null )
		{
			Shader shader = Shader.Find( "Bom/Orb" );
			if( shader != null )
			{
				m_orbMaterial = new Material( shader );
				m_renderer.material = m_orbMaterial;

				// These calls only store the same field values again; the material receives them
				// in UpdateOrbParam.
				SetOrbColor( m_color );
				SetOrbSize( m_size );
				SetOrbGlowSize( m_glowSize );
				SetBlurWeight( m_blurWeight1, m_blurWeight2, m_blurWeight3 );
			}
		}
	}

	protected override void Update()
	{
		base.Update();

		if( m_orbMaterial == null ){ return; }

		// 座標を更新して、座標の履歴を更新
		Vector3 pos = transform.localPosition;
		Vector3 scale = transform.localScale;
		// Writes the current position into the history; UpdateSystem at the end of Update advances
		// the buffer.
		m_buffer.Set( 0, pos );

		// 揺らめきエフェクトを管理する参照点をロックしていなければ処理
		if( !m_blurLock )
		{
			// 過去フレーム毎に座標を取得して行く
			for( int i = 1; i <= 3; ++i )
			{
				// 過去座標とオブジェクト座標の差分ベクトルを求め、
				// 自体の大きさで正規化を行って、0-1 に変換する処理
				Vector3 longv = m_buffer.Get( 0, 3 * i ) - pos;

				// 正規化後の UV 座標となる Vector3 に変換して渡す
				Vector3 uv = new Vector3( (longv.x / scale.x) + 0.5f, (longv.y / scale.y) + 0.5f, 0.0f );
				m_orbMaterial.SetVector( "_OrbBlurPos" + i, uv );
			}
		}

		// パラメータを更新
		UpdateOrbParam();

		// バッファを更新
		m_buffer.UpdateSystem();
	}

	// 炎の色を取得
	public Color GetOrbColor(){ return m_color; }

	//　サブスキル変更などの加味されない元となる炎の色を取得
	public Color GetOrbColorDefault(){ return m_orbDefaultColor; }

	// 炎の大きさを取得
	public float GetOrbSize(){ return m_size; }

	// 炎の浮遊部分の大きさを取得
	public float GetOrbGlowSize(){ return m_glowSize; }

	// 炎の色を指定
	public void SetOrbColor( Color color ){ m_color = color; }

	// 炎の大きさを指定
	public void SetOrbSize( float size ){ m_size = size; }

	// 炎の浮遊部分の大きさを指定
	public void SetOrbGlowSize( float size ){ m_glowSize = size; }

	// 炎の過去座標の保存数に応じたブラーの強度を指定
	public void SetBlurWeight( float blur1, float blur2, float blur3 )
	{
		m_blurWeight1 = blur1;
		m_blurWeight2 = blur2;
		m_blurWeight3 = blur3;
	}

	// UV 座標をロックする
	public void LockBlurPos( Vector2 blur1, Vector2 blur2, Vector2 blur3 )
	{
		// Ignored while already locked or without a material. Once locked, Update stops
		// overwriting these blur positions until UnLockBlurPos is called.
		if( m_blurLock || m_orbMaterial == null ){ return; }

		// UV 座標を変更してロックする
		m_orbMaterial.SetVector( "_OrbBlurPos1", blur1 );
		m_orbMaterial.SetVector( "_OrbBlurPos2", blur2 );
		m_orbMaterial.SetVector( "_OrbBlurPos3", blur3 );
		m_blurLock = true;
	}

	// UV 管理をロックを解除する
	public void UnLockBlurPos()
	{
		m_blurLock = false;
	}

	// オーブの見た目を変化させる際の処理
	protected void UpdateOrbParam()
	{
		// Assumes m_orbMaterial is set; the only shown caller is Update, which checks for null
		// first.
		m_orbMaterial.SetColor( "_Tint", m_color );
		m_orbMaterial.SetFloat( "_OrbSize", m_size );
		m_orbMaterial.SetFloat( "_GlowSize", m_glowSize );
		m_orbMaterial.SetFloat( "_Hardness", m_hardness );
		m_orbMaterial.SetFloat( "_OrbBlurWeight1", m_blurWeight1 );
		m_orbMaterial.SetFloat( "_OrbBlurWeight2", m_blurWeight2 );
		m_orbMaterial.SetFloat( "_OrbBlurWeight3", m_blurWeight3 );
	}

// ////////////////////////////////////////////////////////////
// インスペクタから設定するメンバ変数
// ////////////////////////////////////////////////////////////
	// エフェクトの色
	[SerializeField] private Color m_color = Color.white;

	// エフェクトの大きさ
	[SerializeField] private float m_size = 0.1f;
	[SerializeField] private float m_glowSize = 0.08f;

	// 揺らめきの強度
	[SerializeField] private float m_blurWeight1 = 0.6f;
	[SerializeField] private float m_blurWeight2 = 0.4f;
	[SerializeField] private float m_blurWeight3 = 0.3f;

	// 柔らかさ
	[SerializeField] private float m_hardness = 2.3f;

// ////////////////////////////////////////////////////////////
// member 変数
// ////////////////////////////////////////////////////////////
	private Renderer m_renderer;
	private Material m_orbMaterial;
	private GameObject m_orbObject;
	private bool m_blurLock;
	private DataBuffer<Vector3> m_buffer = new DataBuffer<Vector3>( 1, 10, Vector3.zero );

	// 元となる炎の色
	private Color m_orbDefaultColor = Color.white;
}
}

/*
 * Draws a darkness effect. Before the game camera renders, enabled DarkScreenLight meshes are
 * drawn into a small RenderTexture cleared to black, and that texture is shown on a full-screen
 * quad using the Bom/DarkScreen shader. Setup is a task queued in Start and executed by Update. It
 * waits for CommonWork and its Map, then builds a disabled offscreen camera, the texture and the
 * quad. The component registers in CommonWork on Awake and removes itself and what it built on
 * OnDestroy.
 */
using UnityEngine;
using LORBERIA;
using System.Collections;
using System.Collections.Generic;

namespace Bom {

	/// <summary>
	/// 闇演出専用描画管理
	/// </summary>
	public class DarkScreenRender : ObjectBase
	{
		/// <summary>
		/// タスクID
		/// </summary>
		private enum TASK_TYPE {
			INITIALIZE,		//!< 初期化

			MAX_NUM,
		}

		// セットアップ
		private const float		DARK_SCREEN_Z			= 4.0f;
		/// <summary>
		/// The buffer is 1/8 of the camera's pixel size, so a 1920x1080 camera gives a 240x135
		/// texture.
		/// </summary>
		private const float		SCREEN_BUFFER_RATIO		= 0.125f;		// 画面とオフスクリーン描画先のバッファサイズ比
		
		private RenderTexture					m_screenTex;				// マスク演出用オフスクリーン描画先
		private GameObject						m_screenQuad;				// 全画面暗転テキスチャ貼り付けポリゴン
		private Camera							m_baseCamera;				// 基準カメラ
		private Camera							m_offscreenCamera;			// オフスクリーン描画用カメラ
		private CameraClearFlags				m_preClearFlag;				// 基準カメラのクリアフラグ
		private int								m_waitFrame;				// プレレンダーを飛ばすフレーム数（起動直後の２フレームは飛ばす、という程度の意味）

		private TaskManager						m_taskManager			= new TaskManager( 10, 50, 1000 );

		private Color							m_color					= Color.black;


		#region method

		/// <summary>
		/// 「OnPreRender」イベント
		/// </summary>
		private void OnPreRender()
		{
			lock( this )
			{
				// 規定数のフレーム経過前はバグるので、処理しない（起動直後が不安定なので、初期２呼び出しは回避）
				if ( 0 < m_waitFrame )
				{
					m_waitFrame = 0;
					return;
				}
				++m_waitFrame;

				// 演出オブジェクトの取得
				IList< GameUnit > lights = BomGameEngine.GetCommonWork().UnitContainer.GetTypeListFilter< DarkScreenLight >( BomType.UNIT_TYPE.EFFECT );

				// 描画先が設定されているか
				if ( m_screenTex == null )
				{
					return;
				}

				//  カメラの視野角を合わせる
				SyncCamera();

				// Mask view projection transformation
				Matrix4x4 vp = m_offscreenCamera.projectionMatrix * m_offscreenCamera.worldToCameraMatrix;
				// Create mask in the offscreen buffer
				Graphics.SetRenderTarget( m_screenTex );	// オフスクリーンバッファに切り替え
				GL.Clear(true, true, Color.black, 0);		// オフスクリーンバッファをクリア
				foreach ( DarkScreenLight light in lights )
				{
					if ( !light.IsLightEnable() ) {
						continue;
					}
					DarkScreenLight.LightData lightData = light.GetLightData();
					Material mat = lightData.renderer.material;
					// Each light's model matrix is folded into the view-projection and passed as
					// _mvp, which is why the mesh below is drawn with an identity matrix.
					Matrix4x4 mvp = vp * lightData.obj.transform.localToWorldMatrix;
					mat.SetMatrix("_mvp", mvp);
					// SetPass must succeed before DrawMeshNow; a light whose shader pass cannot be
					// set is skipped.
					if ( !mat.SetPass(0) ) {
						// 加算効果シェーダー読み込みに失敗
						continue;
					}
					Graphics.DrawMeshNow( lightData.mesh, Matrix4x4.identity );
				}
				Graphics.SetRenderTarget( null ); // オフスクリーンバッファを基準バッファに切り替え
			}
		}

		private void Awake ()
		{
			// CommonWorkにスタック
			CommonWork work = BomGameEngine.GetCommonWork();
			if ( work != null )
			{
				work.DarkScreenRender = this;
			}
		}

		private void Start()
		{
			// 初期化
			m_taskManager.Add( (int)TASK_TYPE.INITIALIZE, Task_Initialize, null, false );
		}

		/// <summary>
		/// 更新
		/// </summary>
		private void Update()
		{
			// システム系も
			if ( !m_taskManager.IsEmpty( (int)TASK_TYPE.INITIALIZE ) )
			{
				// While the initialization task is still queued, no other task runs that frame.
				m_taskManager.Execute( (int)TASK_TYPE.INITIALIZE, true );
				return;
			}

			// The loop starts after INITIALIZE; with MAX_NUM equal to 1 it runs no tasks.
			for ( int i = 1, num = (int)TASK_TYPE.MAX_NUM; i < num; i++ )
			{
				m_taskManager.Execute( i, true );
			}
		}

		private void OnDestroy()
		{
			if ( m_screenTex != null )
			{
				m_screenTex.Release();
				m_screenTex = null;
			}
			if ( m_offscreenCamera != null )
			{
				Destroy( m_offscreenCamera.gameObject );
				m_offscreenCamera = null;
			}
			if ( m_screenQuad != null )
			{
				Destroy( m_screenQuad );
				m_screenQuad = null;
			}

			// CommonWorkからアンスタック
			CommonWork work = BomGameEngine.GetCommonWork();
			if ( work != null )
			{
				work.DarkScreenRender = null;
			}
		}
		#endregion //! method

		/// <summary>
		/// 画面暗転のクリル描画のON/OFFを切り替え
		/// </summary>
		public void SetScreenEnable( bool enable )
		{
			m_screenQuad.gameObject.SetActive( enable );
		}

		/// <summary>
		/// 画面暗転の色のアルファ値を切り替え
		/// </summary>
		public void SetScreenAlpha( float a )
		{
			// Only the alpha changes and the color stays black. The tint goes to the quad's
			// material, so this works only after setup has built the quad.
			m_color = new Color( m_color.r, m_color.g, m_color.b, a );
			Renderer renderer = m_screenQuad.GetComponent< Renderer >();
			renderer.material.SetColor( "_Tint", m_color );
		}

		#region private
		/// <summary>
		/// オフスクリーン描画用RenderTexture作成
		/// </summary>
		RenderTexture CreateRenderTexture( int w, int h, int depthBit, RenderTextureFormat format )
		{
			RenderTexture tex = new RenderTexture( w, h, depthBit, format );
			tex.filterMode = FilterMode.Point;
			tex.useMipMap = false;
			tex.generateMips = false;
			tex.enableRandomWrite = true;
			tex.Create();
			return tex;
		}

		/// <summary>
		/// 処理済の基準カメラの投影行列をオフスクリーン描画用カメラにも反映
		/// </summary>
		void SyncCamera()
		{
			// ベースカメラと同じパラメータを設定
			m_offscreenCamera.CopyFrom( m_baseCamera );
			// CopyFrom also copies the enabled state and clear flags, so both are reset
			// afterwards. The camera stays disabled, so Unity never renders it on its own, and
			// only its matrices are used.
			m_offscreenCamera.enabled = false;
			m_offscreenCamera.clearFlags = CameraClearFlags.Nothing;	// クリアしない
		}

		/// <summary>
		/// 描画物の位置を合わせる
		/// </summary>
		/// <param name="obj"></param>
		void UpdateFullScreenQuad( GameObject obj )
		{
			// ビューポート矩形のワールド座標計算
			Vector2 min = m_baseCamera.ViewportToWorldPoint( new Vector3( 0.0f, 1.0f, 0.0f ) );
			Vector2 max = m_baseCamera.ViewportToWorldPoint( new Vector3( 1.0f, 0.0f, 0.0f ) );
			// Viewport (0,1) is the top-left corner and (1,0) the bottom-right, so the size comes
			// out positive. For a view spanning x -8 to 8 and y -5 to 5, min is (-8,5), max is
			// (8,-5) and size is (16,10). That gives position (0,0,4) and scale (16,-10,1), and
			// the negative Y mirrors the quad vertically.
			Vector2 size = new Vector2( max.x - min.x, min.y - max.y );// Yが逆にきているので、符号は逆（追加した方が下部）

			// 座標を合わせる
			obj.transform.position = new Vector3( min.x + size.x / 2.0f, max.y + size.y / 2.0f, DARK_SCREEN_Z );
			obj.transform.localScale = new Vector3( size.x, -size.y, 1.0f );
		}
		#endregion //! private


		#region task
		/// <summary>
		/// 初期化
		/// </summary>
		public bool Task_Initialize( TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam )
		{
			lock( this )
			{
				CommonWork work = BomGameEngine.GetCommonWork();
				// パラメータ取得
				if ( work == null || work.Map == null )
				{
					// Returning false here leaves setup unfinished; Update keeps executing the
					// task while it stays queued.
					return false;
				}

				if ( BomGameEngine.GetInstance() != null )
				{
					m_baseCamera = BomGameEngine.GetInstance().GetGameCamera();
				}
				if ( m_baseCamera == null )
				{
					m_baseCamera = Camera.main;
				}

				// オフスクリーン描画用カメラ作成
				GameObject offscreenCameraObject = new GameObject( "OffScreenCamera" );
				m_offscreenCamera = offscreenCameraObject.AddComponent< Camera >();
				m_offscreenCamera.transform.parent = m_baseCamera.transform;
				m_offscreenCamera.transform.localPosition = Vector3.zero;
				SyncCamera();

				// 暗転演出用バッファ作成
				RenderTextureFormat format = RenderTextureFormat.ARGB32;
				m_screenTex = CreateRenderTexture( 
					(int)( m_offscreenCamera.pixelWidth * SCREEN_BUFFER_RATIO ),
					(int)( m_offscreenCamera.pixelHeight * SCREEN_BUFFER_RATIO ),
					0, format );

				// 暗転用描画ポリゴン作成
				m_screenQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
				m_screenQuad.name = "DarkScreen";
				m_screenQuad.transform.parent = this.gameObject.transform;
				Renderer renderer = m_screenQuad.GetComponent< Renderer >();
				Shader shader = Shader.Find( "Bom/DarkScreen" );
				if( shader != null ) {
					renderer.material = new Material( shader );
				}
				// If Bom/DarkScreen is not found, the primitive's default material still receives
				// the mask texture.
				renderer.material.mainTexture = m_screenTex;		// オフスクリーンバッファテキスチャをマスクに設定
				UpdateFullScreenQuad( m_screenQuad );

				return true;
			}
		}
		#endregion //! task
	}
}

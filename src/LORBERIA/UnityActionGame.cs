/*
 * Provides a base for launching a game engine component. StartGameSystem creates a uniquely named
 * top GameObject at the origin and adds the engine of type T to it, the camera helpers build
 * orthographic cameras as its children, and EndGameSystem destroys that object along with
 * everything under it. The camera helpers return null until StartGameSystem has created the top
 * object.
 */
using UnityEngine;
using System;

/// <summary>
/// Unityに依存したメソッドやクラスを定義している場所です。
/// ゲームエンジンは、状態管理やアセット管理などを担当しますが、
/// LORBERIA_Arcadeは、画面構成やアセットの読み込みなどのメソッドをここに定義しています。
/// 
/// 概念としてUAGSは、ゲーム状態やステートを管理するものです。
/// 直接、UnityにあるシステムやAPIを使用してはいけません。
/// できないから拡張しているわけですが、次の制約があります。
///     1.Arcadeのシーンサイズは固定
///     2.シーンはプログラマが作る
///     3.シーンの拡大に追従して拡張する
/// カメラが固定処理なのは、スマホの画面サイズが固定だからです。
/// プラットフォームによって変更が起こる制御は、UAGSの範疇ではありません。
/// UAGSは、Unityを利用し、動作させるシステムのハードウェアとハンドシェイク
/// するものとなります。
/// </summary>
namespace LORBERIA
{
	//----------------------------------------------------
	/// <summary>
	/// Unityを活用するクラス
	/// </summary>
	public class UnityActionGame : SystemBase
	{
		// ゲーム
		private GameObject	m_topGameObject;

		//---------------------------------------------
		/// <summary>
		/// 派生クラスに実装してください
		/// Unity実装された物を返せばUAGS_Arcadeで利用できます
		/// </summary>
		/// <returns></returns>
		protected virtual T StartGameSystem<T> (string titleName) where T : GameEngine
		{
			// ゲーム名が設定されているか
			string gameName = titleName;
			if( gameName == null || gameName.Equals(string.Empty))
			{
				gameName = "LORBERIA_GAME";
			}

			// 同じゲーム名がすでに存在するならインクリメントさせます
			int addNum = 1;
			// Suffixes build up: if "Game" exists, the name becomes "Game-1", and if that exists
			// too, it becomes "Game-1-2".
			while ( GameObject.Find(gameName) != null ) {
				gameName = gameName + "-" + addNum;
				++addNum;
			}

			// ゲームの名称のトップゲームオブジェクトを作る
			m_topGameObject = new GameObject(gameName);
			m_topGameObject.transform.position = Vector3.zero;

			// ゲームエンジンを初期化し、取得
			return m_topGameObject.AddComponent<T>();
		}

		//---------------------------------------------
		/// <summary>
		/// 派生クラスに実装してください。ゲームを終了処理します
		/// </summary>
		/// <returns></returns>
		protected virtual void EndGameSystem()
		{
			if ( m_topGameObject == null ) {
				return;
			}

			// Unity destroys the object at the end of the frame, and clearing the field now makes
			// later calls return early or return null.
			GameObject.Destroy(m_topGameObject);
			m_topGameObject = null;
		}

		//---------------------------------------------
		/// <summary>
		/// 派生クラスで実行しましょう。
		/// </summary>
		/// <returns></returns>
		protected GameObject GetTopGameObject()
		{
			return m_topGameObject;
		}

		//-------------------------------------------------------
		// UnityActionGameクラス実装クラスのメソッド
		//-------------------------------------------------------

		//---------------------------------------------------------------
		/// <summary>
		/// ゲーム表示用のメインカメラを作る
		/// </summary>
		/// <returns>The game camera.</returns>
		protected virtual Camera CreateGameCamera()
		{
			if ( m_topGameObject == null ) {
				return null;
			}

			// カメラ
			GameObject obj = new GameObject("GameCamera");
			obj.transform.parent = m_topGameObject.transform;

			Camera camera = obj.AddComponent<Camera>();
			camera.orthographic = true;
			// Placed at z -10 so it sees objects at z 0 in front of it.
			camera.transform.position = new Vector3(0, 0, -10);
			camera.backgroundColor = Color.black;

			return camera;
		}


		//---------------------------------------------------------------
		/// <summary>
		/// 背景を表示するためのカメラを生成する
		/// </summary>
		/// <returns>The background camera.</returns>
		protected virtual Camera CreateBackgroundCamera(Camera mainCamera, Color backgroundColor)
		{
			// mainCamera is changed in place and must not be null.
			if ( m_topGameObject == null ) {
				return null;
			}

			// カメラ
			GameObject obj = new GameObject("BackgroundCamera");
			obj.transform.parent = m_topGameObject.transform;

			Camera camera = obj.AddComponent<Camera>();
			camera.orthographic = true;
			camera.transform.position = new Vector3(0, 0, -10);
			camera.backgroundColor = backgroundColor;

			camera.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
			
			// メインカメラ本体
			camera.depth = 0.0f;
			// Depth 0 draws the background first and depth 1 draws the main camera over it.
			// Because the main camera clears nothing, the background's solid colour shows wherever
			// the main view draws nothing.
			mainCamera.depth = 1.0f;

			// クリアフラグを設定
			camera.clearFlags = CameraClearFlags.SolidColor;
			mainCamera.clearFlags = CameraClearFlags.Nothing;

			// Limits the background camera to objects on layer index 5.
			camera.cullingMask = 1 << 5;

			return camera;
		}
	}
}

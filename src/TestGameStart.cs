/*
 * Starts the test game from a scene object and ends it when the object is destroyed or the
 * application quits.
 */
using UnityEngine;
using Bom;

public class TestGameStart : MonoBehaviour
{

	public TestGameStart()
	{}

	/// <summary>
	/// Takes effect only if called before Awake, which reads the name when starting the game.
	/// </summary>
	public void SetStartSequenceName( string name )
	{
		m_startSequenceName = name;
	}

	// Use this for initialization
	void Awake ()
	{
		BomTestGameParam param = new BomTestGameParam();
		param.gameTitle = BomType.GAME_TITLE.TEST;
		BomTestGame.StartGame( m_startSequenceName, param );
	}

	// Update is called once per frame
	void Update ()
	{

	}

	void OnDestroy()
	{
		// 念の為、テストモードはここで終了させる。
		BomTestGame.EndGame();
	}

	void OnApplicationQuit()
	{
		// 本体側がOnApplicationQuitでEndGame()を呼ばないので、ここで呼んでおく
		BomTestGame.EndGame();
	}

	[SerializeField]
	private string				m_startSequenceName = "BootSequence";
}

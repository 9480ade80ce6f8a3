/*
 * Builds a paged debug menu for auditioning sounds, with one stop button and one button per label
 * index from 0 to 100. Every button routes its state string to SePlayCallback. An empty string
 * stops the BGM category, and anything else is parsed as a label index and played by the label's
 * name. OnGUI draws a Back Menu button and drives the button manager. Terminating tears down the
 * buttons and stops the BGM category.
 */
using UnityEngine;
using LORBERIA;
using USnd;

namespace Bom
{
	/// <summary>
	/// サウンドテストシーケンス
	/// </summary>
	public class SoundTestSequence : BomSequenceBase
	{
		private LORBERIA.DebugSystem.ButtonManager m_debugButtonManager = new LORBERIA.DebugSystem.ButtonManager();

		public SoundTestSequence()
		{
		}

		public override void OnInitialize( LORBERIA.Sequence tPreSeq )
		{
			Camera camera = BomGameEngine.GetInstance().GetGameCamera();
			Rect rect = camera.pixelRect;
			// Shifts the button area 50 pixels down, matching the height of the Back Menu button
			// drawn at the top in OnGUI.
			rect.y += 50;

			m_debugButtonManager.Initialize( rect );
			// Its empty state string is what SePlayCallback treats as stop.
			m_debugButtonManager.Add( new LORBERIA.DebugSystem.Button( "STOP BGM", string.Empty , this.SePlayCallback ), 0 );

			const int DISP_NUM = 5;
			for(int i = 0; i < 101; i ++){
				// Five per page, so for example i = 12 lands on page 2, and index 100 sits alone
				// on page 20.
				int page = i / DISP_NUM;
				USndDefine.Label k = (USndDefine.Label)i;
				// The caption is the enum name. The state is the decimal index, which the callback
				// parses back into the label.
				LORBERIA.DebugSystem.Button button = new LORBERIA.DebugSystem.Button( k.ToString(), i.ToString() , this.SePlayCallback );
				m_debugButtonManager.Add( button, page );
			}
		}

		public override void OnUpdateSystem()
		{
		}

		public override void OnUpdate()
		{
		}

		public override void OnParallelUpdate()
		{
		}

		public override void OnGUI()
		{
			if(GUI.Button(new Rect(0,0,200,50), "Back Menu")){
				// UpdateSystem below still runs for the rest of this frame after the removal.
				BomGameEngine.GetCommonWork().GameEngine.GetSequenceManager().RemoveAt( this );
			}

			m_debugButtonManager.UpdateSystem();
		}

		public override void OnParallelOnGUI()
		{
		}

		public override void OnTerminate()
		{
			m_debugButtonManager.Terminate();

			// BGM停止
			SoundEngine soundEngine = BomGameEngine.GetInstance().GetSoundEngine();
			soundEngine.StopCategory( USndDefine.Category.BGM, -1 );
		}

		public override void OnSleep( LORBERIA.Sequence tChildSeq )
		{
			base.OnSleep( tChildSeq );
		}

		public override void OnReturn( LORBERIA.Sequence tChildSeq )
		{
			base.OnReturn( tChildSeq );
		}

		public override void OnMessage( object tMes )
		{
		}

		private string SePlayCallback( string strNowState )
		{
			// Without an engine instance, nothing plays and the state is returned unchanged.
			if( BomGameEngine.GetInstance() == null ){
				return strNowState;
			}

			// 選択指示
			SoundEngine soundEngine = BomGameEngine.GetInstance().GetSoundEngine();

			if( strNowState.Equals( string.Empty ) ){
				soundEngine.StopCategory( USndDefine.Category.BGM, -1 );
			} else {
				// For example, "7" becomes label value 7, which is played by its name string.
				USndDefine.Label soundID = (USndDefine.Label)(int.Parse(strNowState));
				soundEngine.Play( soundID.ToString(), 0f, 0 );
			}

			return strNowState;
		}
	}
}

/*
 * Builds a tree of debug-menu rows. A root from CreateFolder gains children through the Add
 * methods, each of which sets the child's _parent. InstantiateData creates one row's UI from a
 * BOOT prefab chosen by row type and wires up its input: a folder passes itself to its openFolder
 * callback, an event row calls its action with true, and a check row stores the new state and
 * forwards it. Row text is a Func, so UpdateUI can recompute it on every call.
 */
using System;
using System.Collections.Generic;
using LORBERIA;

namespace Bom {
	/// <summary>
	/// デバッグメニューの1行分のデータ (フォルダ、イベント、ラベル、チェック)
	/// </summary>
	/// <remarks>
	/// フォルダは子の行を持ちます。InstantiateData で行の UI を作り、UpdateUI で表示文字列を更新します。
	/// </remarks>
	public class DebugColumnData {

		//
		//	行の種類
		//
		private enum ColumnType {
			Folder,
			Event,
			Label,
			Check,
		}

		//
		//	行の UI (BOOT アセットバンドル)
		//
		private const string UI_FOLDER	= "UI.Debug.Folder";
		private const string UI_EVENT	= "UI.Debug.Button";
		private const string UI_LABEL	= "UI.Debug.Label";
		private const string UI_CHECK	= "UI.Debug.Check";
		private const string UI_TEXT	= "text.Label";

		//
		//	メンバー
		//
		public DebugColumnData _parent;
		public List<DebugColumnData> _list = new List<DebugColumnData>();

		private ColumnType m_type;
		private Func<string> m_text;
		private Action<bool> m_event;
		private Action<DebugColumnData> m_openFolder;
		private bool m_isOn;
		private UIComponent m_ui;

		/// <summary>
		/// The constructor is private, so rows are made only through CreateFolder and the Add
		/// methods.
		/// </summary>
		private DebugColumnData( ColumnType type, Func<string> text ) {
			m_type = type;
			m_text = text;
		}

		//
		//	一番上のフォルダを作る
		//
		public static DebugColumnData CreateFolder( Func<string> text, Action<DebugColumnData> openFolder ) {
			var folder = new DebugColumnData( ColumnType.Folder, text );
			folder.m_openFolder = openFolder;
			return folder;
		}

		//
		//	子のフォルダを追加する (押すと openFolder に子のフォルダが渡される)
		//
		public DebugColumnData AddFolder( Func<string> text, Action<DebugColumnData> openFolder ) {
			// The child is returned so the caller can add rows under it.
			var folder = CreateFolder( text, openFolder );
			AddChild( folder );
			return folder;
		}

		//
		//	押すと処理を行う行を追加する (処理が null なら見出し)
		//
		public void AddEvent( Func<string> text, Action<bool> onEvent ) {
			var data = new DebugColumnData( ColumnType.Event, text );
			data.m_event = onEvent;
			AddChild( data );
		}

		//
		//	文字だけの行を追加する
		//
		public void AddLabel( string text ) {
			// The closure captures the fixed string, so a label's text never changes on update.
			AddChild( new DebugColumnData( ColumnType.Label, () => { return text; } ) );
		}

		//
		//	ON/OFF を切り替える行を追加する
		//
		public void AddCheck( Func<string> text, Action<bool> onChange, bool isOn ) {
			var data = new DebugColumnData( ColumnType.Check, text );
			data.m_event = onChange;
			data.m_isOn = isOn;
			AddChild( data );
		}

		//
		//	行の UI を contents の子として作る
		//
		public void InstantiateData( UIComponent contents ) {
			string uiName;
			switch( m_type ) {
			case ColumnType.Folder:	uiName = UI_FOLDER;	break;
			case ColumnType.Event:	uiName = UI_EVENT;	break;
			case ColumnType.Check:	uiName = UI_CHECK;	break;
			// Label rows, and any type not listed, use the label prefab.
			default:				uiName = UI_LABEL;	break;
			}

			var uiController = BomGameEngine.GetInstance().GetUIController();
			m_ui = uiController.Instantiate( BomType.ASSET_BUNDLES.BOOT.GetPrefabPath( uiName ), contents.gameObject );
			// If the prefab cannot be created, m_ui stays null and later UpdateUI calls do
			// nothing.
			if( m_ui == null ) {
				return;
			}
			// The scale is reset to one after the row is parented under contents.
			m_ui.transform.localScale = UnityEngine.Vector3.one;

			switch( m_type ) {
			case ColumnType.Folder:
				m_ui.AddDecideEventListener( ( data ) => {
					if( m_openFolder != null ) {
						m_openFolder( this );
					}
				}, 0f, 0.1f, null );
				break;
			case ColumnType.Event:
				m_ui.AddDecideEventListener( ( data ) => {
					if( m_event != null ) {
						m_event( true );
					}
				}, 0f, 0.1f, null );
				break;
			case ColumnType.Check:
				// The stored initial state is applied before the change listener is attached.
				m_ui.SetOn( m_isOn );
				m_ui.SetOnToggleValueChangedEvent( ( isOn ) => {
					m_isOn = isOn;
					if( m_event != null ) {
						m_event( isOn );
					}
				} );
				break;
			}

			UpdateUI();
		}

		//
		//	表示文字列を更新する
		//
		public void UpdateUI() {
			if( m_ui == null ) {
				return;
			}
			// When the prefab has no text.Label child, the text is set on the row's root component
			// instead. A null text function shows an empty string.
			var text = m_ui.GetUIComponent( UI_TEXT ) ?? m_ui;
			text.SetText( m_text != null ? m_text() : string.Empty );
		}

		//
		//	子の行を追加する
		//
		private void AddChild( DebugColumnData data ) {
			data._parent = this;
			_list.Add( data );
		}
	}
}

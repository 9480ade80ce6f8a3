/*
 * Provides an on-screen debug overlay. Analyze keeps static figures on garbage collections, heap
 * size and frame rate, and formats them as text. ButtonManager owns a ButtonBook, which holds
 * ButtonPages, which hold ButtonObjects such as Button, ButtonGroup and ParallelButtonList. Each
 * UpdateOnGUI call passes down that chain and draws with GUI.Button, so the chain must be driven
 * from inside OnGUI. Initialize must come before Add, Remove or RemovePage, which return false
 * until then. A Button shows "name:state", and its callback returns the next state text.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

namespace LORBERIA
{
	public class DebugSystem
	{
		public class Analyze : SystemBase
		{
			/// <summary>
			/// Static fields, so every Analyze instance and caller shares one set of figures.
			/// </summary>
			static int m_lastCollectCount = 0;
			static double m_lastCollectTime = 0.0;

			static Info m_analyzeInfo;

			public struct Info
			{
				public double lastCollectDeltaTime;
				public long lastCollectAlloc;
				public double lastCollectExecTime;

				public long totalAllocMemory;
				public long peakTotalAllocMemory;

				public float fps;
			}

			public static void UpdateSystem ()
			{
				// Counts generation-0 collections only. A change since the last call means at
				// least one collection ran in between.
				int nowCollectCount = System.GC.CollectionCount (0);

				if (m_lastCollectCount != nowCollectCount) 
				{
					// Seconds since the previous detected collection. The first detection measures
					// from startup, because m_lastCollectTime starts at 0.
					m_analyzeInfo.lastCollectDeltaTime = Time.realtimeSinceStartup - m_lastCollectTime;
					m_lastCollectTime = Time.realtimeSinceStartup;

					// The frame time of the frame in which the collection was noticed, not a
					// measured collection time.
					m_analyzeInfo.lastCollectExecTime = Time.deltaTime;

					m_lastCollectCount = nowCollectCount;

					// Compares against the heap size stored by the previous call, so it must run
					// before the next line overwrites it. For example, previous 5,000,000 and now
					// 3,000,000 gives -2,000,000, so the value can be negative when memory was
					// freed.
					m_analyzeInfo.lastCollectAlloc = System.GC.GetTotalMemory (false) - m_analyzeInfo.totalAllocMemory;
				}

				m_analyzeInfo.totalAllocMemory = System.GC.GetTotalMemory (false);
				// The peak only ever rises; nothing resets it.
				m_analyzeInfo.peakTotalAllocMemory = ( m_analyzeInfo.peakTotalAllocMemory < m_analyzeInfo.totalAllocMemory ) ? m_analyzeInfo.totalAllocMemory : m_analyzeInfo.peakTotalAllocMemory ;
				m_analyzeInfo.fps = 1.0f / Time.deltaTime;
			}

			public static string GetAnalyzeInfoString ()
			{
				string returnString = string.Empty;

				// Truncates to two decimals: 0.01678 × 100 = 1.678, cast to 1, then 1 / 100 =
				// 0.01.
				returnString += "lastExecTimeGC :" + (int)( m_analyzeInfo.lastCollectExecTime * 100.0 ) / 100.0f + "\n";
				returnString += "lastDeltaTimeGC :" + (int)( m_analyzeInfo.lastCollectDeltaTime * 100.0 ) / 100.0f + "\n";
				// Divides by 1000, and integer division truncates, so 1,999 bytes prints as 1 KB.
				returnString += "lastAllocGC : " + m_analyzeInfo.lastCollectAlloc / 1000 + " KB\n";

				returnString += "allocMemory : " + m_analyzeInfo.totalAllocMemory / 1000 + " KB\n";
				returnString += "peakAllocMemory : " + m_analyzeInfo.peakTotalAllocMemory / 1000 + " KB\n";

				returnString += "fps : "+ m_analyzeInfo.fps + "\n";

				return returnString;
			}

			public static Info GetAnalyzeInfo () { return m_analyzeInfo; }
		}


		public class ButtonManager : SystemBase
		{
			/// <summary>
			/// Null means not initialized; Initialize creates the book and Terminate drops it.
			/// </summary>
			ButtonBook m_tButtonBook = null;
			bool m_bAutoPosition = false;
		
			public bool Initialize ( Rect tButtonArea )
			{
				return Initialize ( tButtonArea, true );
			}
			
			public bool Initialize ( Rect tButtonArea, bool bAutoPosition )
			{
				// A second Initialize without Terminate leaves the existing book and flag
				// untouched.
				if ( m_tButtonBook != null ) return false;
				
				m_tButtonBook = new ButtonBook ( tButtonArea );
				m_bAutoPosition = bAutoPosition;

				return true;
			}

			public bool Terminate ()
			{
				if ( m_tButtonBook == null ) return false;
				
				m_tButtonBook = null;
				m_bAutoPosition = false;

				return true;
			}

			public bool Add ( ButtonObject tButtonObj, int nPageIndex )
			{
				if ( m_tButtonBook == null ) return false;
				// Missing pages are created up to the requested index. With 1 page and nPageIndex
				// 3, nDeltaPage = 4 - 1 = 3, so pages 1 to 3 are created, each with the current
				// auto-position flag.
				if ( nPageIndex < 0  ) return false;
				
				ButtonPage tButtonPage = m_tButtonBook.GetPage ( nPageIndex );

				if ( tButtonPage == null )
				{
					int nDeltaPage = ( nPageIndex + 1 ) - m_tButtonBook.GetPageNum ();

					for ( int i = 0; i < nDeltaPage; i++ )
						m_tButtonBook.CreatePage ( m_bAutoPosition );

					tButtonPage = m_tButtonBook.GetPage ( nPageIndex );
				}

				// False when the object is null or already on that page.
				return tButtonPage.Add ( tButtonObj );
			}

			public bool Remove ( ButtonObject tButtonObj, int nPageIndex )
			{
				if ( m_tButtonBook == null ) return false;
				
				ButtonPage tButtonPage = m_tButtonBook.GetPage ( nPageIndex );
				if ( tButtonPage == null ) return false;
	
				return tButtonPage.Remove ( tButtonObj );
			}

			public bool RemovePage ( int nPageIndex )
			{
				if ( m_tButtonBook == null ) return false;

				// Removing a page shifts later pages down one index, so later Add and Remove calls
				// see the new numbering.
				return m_tButtonBook.DeletePage ( nPageIndex );
			}

			public void UpdateSystem () 
			{
				if ( m_tButtonBook == null ) return;

				m_tButtonBook.UpdateOnGUI ();
			}

			public int GetPageNum ( )
			{
				return ( m_tButtonBook == null ) ? 0 : m_tButtonBook.GetPageNum ();
			}
			
		}

		public class ButtonObject : SystemBase
		{
			/// <summary>
			/// Rect is a struct, so GetRect returns a copy; changes to it take effect only through
			/// SetRect.
			/// </summary>
			Rect m_tRect = new Rect ();

			ButtonObject m_tParent = null;

			bool m_bAttach = false;

			/// <summary>
			/// The base draws nothing. Overrides return true when a click happened this frame.
			/// </summary>
			public virtual bool UpdateOnGUI () { return false; }

			public void SetRect ( Rect tRect ) { m_tRect = tRect; }
			
			public virtual void SetPosition ( float fX, float fY ) 
			{ 
				m_tRect.x = fX;
				m_tRect.y = fY;
			}

			public virtual void SetSize ( float fW, float fH ) 
			{ 
				m_tRect.width = fW;
				m_tRect.height = fH;
			}

			public void SetParent ( ButtonObject tParent ) { m_tParent = tParent; }

			public Rect GetRect () { return m_tRect; }

			public ButtonObject GetParent () { return m_tParent; }

			protected void SetAttach ( bool bFlag ) { m_bAttach = bFlag; }

			protected bool IsAttach () { return m_bAttach; }
		}

		public class Button : ButtonObject
		{
			/// <summary>
			/// Receives the current state text and returns the next one; a null return is stored as
			/// empty.
			/// </summary>
			public delegate string Callback ( string strNowState );	

			Callback m_tCallback;

			float m_fCharButtonSize;
			float m_fButtonSizeHeight;
			
			/// <summary>
			/// Constructor defaults: position (50,50), white, 10 units per character, height 40.
			/// </summary>
			public Button ( string strName, string strInitState, Callback tCallback ) 
				: this ( strName, strInitState, tCallback, new Vector2 ( 50.0f, 50.0f ) )
			{

			}

			public Button ( string strName, string strInitState, Callback tCallback, Vector2 vecPosition ) 
				: this ( strName, strInitState, tCallback, vecPosition, Color.white )
			{

			}

			public Button ( string strName, string strInitState, Callback tCallback, Vector2 vecPosition, Color tColor ) 
				: this ( strName, strInitState, tCallback, vecPosition, tColor, 10.0f, 40.0f )
			{

			}

			string m_strName = string.Empty;
			string m_strState = string.Empty;
			string m_strPrint = string.Empty;

			bool m_bEnable = true;

			Color m_tColor = Color.white;

			public Button ( string strName, string strInitState, Callback tCallback, Vector2 vecPosition, Color tColor, float fCharSize, float fButtonHeight ) 
			{
				if ( strName != null ) m_strName = strName;
				m_strState = strInitState;

				m_tCallback = tCallback;
				m_tColor = tColor;

				m_fCharButtonSize = fCharSize;
				m_fButtonSizeHeight = fButtonHeight;
				
				m_strPrint = m_strName + ":" + m_strState;

				// Width and height start at 0 and are filled in by UpdateButtonSize from the
				// label.
				SetRect ( new Rect ( vecPosition.x, vecPosition.y, 0.0f, 0.0f ) );

				UpdateButtonSize ();
			}

			public override bool UpdateOnGUI () 
			{
				if ( ! m_bEnable ) return false;

				Rect tButtonRect = GetRect ();
				ButtonObject tButtonParent = GetParent ();

				// The parent's origin is added to a local copy only, so the stored rect keeps the
				// relative position.
				if ( tButtonParent != null )
				{
					Rect tParentRect = tButtonParent.GetRect ();

					tButtonRect.x += tParentRect.x;
					tButtonRect.y += tParentRect.y;
				}

				// GUI.color is global GUI state, which is why it is reset to white afterwards.
				GUI.color = m_tColor;

				bool bUpdate = false;

				// With a null callback the button is not drawn at all, because the && skips
				// GUI.Button.
				if ( m_tCallback != null &&
					GUI.Button ( tButtonRect, m_strPrint ) )
				{
					 m_strState = m_tCallback ( m_strState );
					if ( m_strState== null ) m_strState = string.Empty;

					m_strPrint = m_strName + ":" + m_strState;

					// The label text changed, so the width is recomputed.
					UpdateButtonSize ();

					bUpdate = true;
				}

				GUI.color = Color.white;

				return bUpdate;
			}

			public void SetEnable ( bool bFlag ) { m_bEnable = bFlag; }

			public override void SetPosition ( float fX, float fY ) { base.SetPosition ( fX, fY ); }
			
			/// <summary>
			/// For Button the first argument is the width per character, not a total width; the
			/// total is derived from the label.
			/// </summary>
			public override void SetSize ( float fCharW, float fH ) 
			{ 
				m_fCharButtonSize = fCharW;
				m_fButtonSizeHeight = fH;

				UpdateButtonSize ();
			}

			public void SetColor ( Color tColor ) { m_tColor = tColor; }
			
			public bool GetEnable () { return m_bEnable; }

			public Color GetColor () { return m_tColor; }


			void UpdateButtonSize ()
			{
				base.SetSize ( GetStringSize ( m_strPrint ), m_fButtonSizeHeight );
			}

			/// <summary>
			/// Each character adds m_fCharButtonSize, and each uppercase letter adds 2 more. For
			/// "Hp:ON" at size 10: 5 characters give 50, and H, O and N add 6, for 56.
			/// </summary>
			float GetStringSize ( string strCheck )
			{
				float fSize = 0.0f;

				char ch;
				
				for ( int i = 0; i < strCheck.Length; i++ )
				{
					ch = strCheck [ i ];

					fSize += m_fCharButtonSize;
					
					if ( char.IsUpper ( ch ) )
						fSize += 2.0f;
				}

				return fSize;
			}
		}

		public class ButtonGroup : ButtonObject
		{
			List < Button > m_tButtonList = new List< Button > ();
			
			bool m_bEnable = true;


			/// <summary>
			/// This instance is the parent.
			/// </summary>
			public ButtonGroup () : this ( 0.0f, 0.0f ) { }
		
			public ButtonGroup ( float fX, float fY ) 
			{
				// A group is its own parent. Buttons added to it get no parent here, so they draw
				// at their own stored coordinates.
				SetParent ( this );

				SetRect ( new Rect ( fX, fY, 0.0f, 0.0f ) );
			}


			public virtual bool Add ( Button tButton )
			{
				if ( tButton == null ) return false;

				if ( 0 <= m_tButtonList.IndexOf ( tButton ) )
					return false;

				// Rejects a button whose position lies left of or above the group origin. The
				// right and bottom edges are not checked.
				if ( ! IsInnerRect ( tButton ) )
					return false;

				m_tButtonList.Add ( tButton );

				return true;
			}

			public virtual bool Remove ( Button tButton )
			{
				if ( tButton == null ) return false;

				bool bReturn = m_tButtonList.Remove ( tButton );						

				return bReturn;
			}

			public override bool UpdateOnGUI ()
			{
				
				if ( ! m_bEnable ) return false;

				UpdateGroupSize ();

				bool bUpdate = false;

				// Every button is updated even after one reports a hit, so all of them draw each
				// frame.
				foreach ( Button tButton in m_tButtonList )
				{
					bool bHit = tButton.UpdateOnGUI ();

					if ( bHit ) 
						bUpdate = true;
				}
							
				return bUpdate;
			}

			public void SetEnable ( bool bFlag ) { m_bEnable = bFlag; }

			public void SetColor ( Color tColor ) 
			{
				foreach ( Button tButton in m_tButtonList )
					tButton.SetColor ( tColor );
			}
			
			public bool GetEnable () { return m_bEnable; }


			protected List < Button > GetButtonList () { return m_tButtonList; }

			/// <summary>
			/// The size runs from the group origin to the farthest right and bottom button edges.
			/// With the group at (10,10) and edges at x 120 and y 60, the size is (110,50). With no
			/// buttons the result is the negated origin.
			/// </summary>
			protected Vector2 GetGroupSize () 
			{
				float fMaxW = 0.0f;
				float fMaxH = 0.0f;
				
				foreach ( Button tButton in m_tButtonList )
				{
					Rect tRect = tButton.GetRect ();
					
					float fW = ( tRect.x + tRect.width );
					float fH = ( tRect.y + tRect.height );

					if ( fMaxW < fW ) fMaxW = fW;
					if ( fMaxH < fH ) fMaxH = fH;
				}		

				Rect tGroupRect = GetRect ();

				return new Vector2 ( fMaxW - tGroupRect.x, fMaxH - tGroupRect.y );
			}

			protected void UpdateGroupSize () 
			{
				Vector2 vecSize = GetGroupSize ();

				base.SetSize ( vecSize.x, vecSize.y );
			}

			protected bool IsInnerRect ( Button tButton )
			{
				Rect tRect = GetRect ();
				Rect tButtonRect = tButton.GetRect ();

				if ( tRect.x <= tButtonRect.x && 
					tRect.y <= tButtonRect.y )
					return true;
						
				return false;
			}
		}
				
		public class ParallelButtonList : ButtonGroup
		{
			Vector2 m_vecMargin = new Vector2 ( 10.0f, 10.0f );

			string	m_strSwitchName = string.Empty;
			Vector2 m_vecSwitchSize = new Vector2 ( 100.0f, 40.0f );

			/// <summary>
			/// Only x is read, as the wrap limit for rows.
			/// </summary>
			Vector2 m_becDrawButtonSizeMax;

			bool	m_bSwitchOn = false;
			
			Color	m_tSwitchOnColor;
			Color	m_tSwitchOffColor;
			
			/// <summary>
			/// No switch name, so the list is always shown in a 500×500 area at the origin.
			/// </summary>
			public ParallelButtonList ( Button [] aInitButtonList )
				: this ( new Rect ( 0.0f, 0.0f, 500.0f, 500.0f ), null, aInitButtonList )
			{

			}

			public ParallelButtonList ( Rect tDrawButtonRect, string strSwitchName, Button [] aInitButtonList )
				: this ( tDrawButtonRect, strSwitchName, aInitButtonList, Color.green, Color.yellow ) 
			{

			}

			public ParallelButtonList ( Rect tDrawButtonRect, string strSwitchName, Button [] aInitButtonList, Color tSwitchOnColor, Color tSwitchOffColor ) 
			{
				m_strSwitchName = strSwitchName;

				m_becDrawButtonSizeMax.x = tDrawButtonRect.width;
				m_becDrawButtonSizeMax.y = tDrawButtonRect.height;

				SetRect ( tDrawButtonRect );

				m_tSwitchOnColor = tSwitchOnColor;
				m_tSwitchOffColor = tSwitchOffColor;

				// With a switch, the group size starts as the switch size.
				if ( strSwitchName != null ) base.SetSize ( m_vecSwitchSize.x, m_vecSwitchSize.y );

				
				if ( aInitButtonList != null )
					foreach ( Button tInitButton in aInitButtonList )
					{
						// Goes through Add, so IsInnerRect checks each button's construction
						// position (default (50,50)), not its laid-out position.
						Add ( tInitButton );
					}
			}

			public override bool Add ( Button tButton )
			{
				if ( tButton == null ) return false;

				List< Button > tButtonList = GetButtonList ();
			
				if ( 0 <= tButtonList.IndexOf ( tButton ) )
					return false;						

				return base.Add ( tButton );
			}

			public override bool Remove ( Button tButton )
			{
				if ( tButton == null ) return false;

				return base.Remove ( tButton );						
			}

			public override bool UpdateOnGUI ()
			{

				// A null switch name skips the switch and always draws the list.
				if ( m_strSwitchName != null )
				{
					Rect tSwitchRect = GetRect ();

					Rect tSwitchButtonRect = new Rect ( tSwitchRect.x, tSwitchRect.y, m_vecSwitchSize.x, m_vecSwitchSize.y );

					// ON draws the switch and then falls through to the buttons. A click turns it
					// OFF, shrinks the size to the switch button and skips the buttons for this
					// frame.
					if ( m_bSwitchOn )
					{
						GUI.color = m_tSwitchOnColor;
						SetColor ( m_tSwitchOnColor );

						if ( GUI.Button ( tSwitchButtonRect, m_strSwitchName + ":ON" ) )
						{
							base.SetSize ( tSwitchButtonRect.width, tSwitchButtonRect.height );

							m_bSwitchOn = false;
							
							return false;
						}											
					}
					else
					{
						// OFF draws only the switch. A click turns it ON, and the buttons first
						// appear on the next frame.
						GUI.color = m_tSwitchOffColor;
						SetColor ( m_tSwitchOffColor );

						if ( GUI.Button ( tSwitchButtonRect, m_strSwitchName + ":OFF" ) ) 
							m_bSwitchOn = true;


						SetColor ( Color.white );
						
						return false;
					}
				}

				// Positions are laid out before drawing, and again after a click, because a new
				// label changes that button's width and so the positions after it.
				UpdateButtonPosition ();

				
				bool bUpdate = base.UpdateOnGUI ();

				if ( bUpdate )
					UpdateButtonPosition ();

				
				SetColor ( Color.white );
				GUI.color = Color.white;

				return bUpdate;
			}

			public void SetMargin ( float fW, float fH )
			{
				m_vecMargin.x = fW;
				m_vecMargin.y = fH;
			}

			public bool IsSwitchOn () { return m_bSwitchOn; }

			/// <summary>
			/// With null, returns the first slot: the origin, moved down by the switch height plus
			/// margin if a switch exists. Otherwise returns the slot right of the given button. For
			/// example, with rect x 0, width 500, margin 10 and a button at x 400 with width 100,
			/// fX = 510 ≥ 500, so the next button wraps to x 0 and y + height + 10. Row height uses
			/// only the given button's height.
			/// </summary>
			Vector2 GetNextButtonPosition ( Button tButton )
			{
				Rect tRect = GetRect ();

				if ( tButton == null ) 
				{
					float fNextY = tRect.y;

					if ( m_strSwitchName != null )  
						fNextY += ( m_vecSwitchSize.y + m_vecMargin.y );

					return new Vector2 ( tRect.x, fNextY );
				}
						
				float fX = 0.0f;
				float fY = 0.0f;

				Rect tButtonRect = tButton.GetRect ();
	
				fX = tButtonRect.x + tButtonRect.width + m_vecMargin.x;
				fY = ( tButtonRect.y );

				if ( ( tRect.x + m_becDrawButtonSizeMax.x ) <= fX )
				{
					fX = tRect.x;
					fY += ( tButtonRect.height + m_vecMargin.y );
				}

				return new Vector2 ( fX, fY );
			}

			void UpdateButtonPosition ()
			{
				List < Button > tButtonList = GetButtonList ();

				Vector2 vecNextPosition = GetNextButtonPosition ( null );

				foreach ( Button tButton in tButtonList )
				{
					tButton.SetPosition ( vecNextPosition.x, vecNextPosition.y );
					vecNextPosition = GetNextButtonPosition ( tButton );
				}
			}
		}


		class ButtonPage : SystemBase
		{			
			List < ButtonObject > m_tButtonObjList = new List< ButtonObject > ();

			Rect m_tPageRect;
			bool m_bAutoPosition;


			public ButtonPage () 
				: this ( new Rect ( 0.0f, 0.0f, 500.0f, 500.0f ), true ) 
			{

			}

			public ButtonPage ( Rect tPageRect, bool bAutoPosition )
			{
				m_tPageRect = tPageRect;
				m_bAutoPosition = bAutoPosition;
			}


			public bool Add ( ButtonObject tButtonObj )
			{
				if ( tButtonObj == null ) return false;

				if ( 0 <= m_tButtonObjList.IndexOf ( tButtonObj ) )
					return false;

				m_tButtonObjList.Add ( tButtonObj );

				return true;
			}

			public bool Remove ( ButtonObject tButtonObj )
			{
				if ( tButtonObj == null ) return false;

				return m_tButtonObjList.Remove ( tButtonObj );
			}

			public bool UpdateOnGUI ()
			{				
				bool bUpdate = false;

				// Auto-positioning overwrites every object's x and y each frame, so SetPosition
				// calls made elsewhere do not last.
				if ( m_bAutoPosition )
					UpdateButtonPosition ();

				foreach ( ButtonObject tButtonObj in m_tButtonObjList )					
				{
					bool bHit = tButtonObj.UpdateOnGUI ();

					if ( bHit ) bUpdate = true;
				}

				return bUpdate;
			}

			/// <summary>
			/// Stacks objects top to bottom from the page origin with a 10-unit gap. Only x and y
			/// change; the stored width and height are kept.
			/// </summary>
			void UpdateButtonPosition () 		
			{
				float fMarginW = 10.0f;

				float fX = m_tPageRect.x;
				float fY = m_tPageRect.y;
				
				foreach ( ButtonObject tButtonObj in m_tButtonObjList )
				{
					Rect tRect = tButtonObj.GetRect ();

					tRect.x = fX;
					tRect.y = fY;

					tButtonObj.SetRect ( tRect );

					fY += tRect.height + fMarginW;
				}
			}
		}

		class ButtonBook : SystemBase
		{
			int m_nNowPageIndex = 0;

			Rect m_tPageMoveButtonRect;
			Rect m_tPageLabelRect;
			Rect m_tPageRect;

			List < ButtonPage > m_tPageList = new List < ButtonPage > ();

			public ButtonBook () 
				: this ( new Rect ( 10.0f, 10.0f, 500.0f, 500.0f ) ) 
			{

			}

			/// <summary>
			/// For an origin of (10,10): the back button is 100×40 at (10,10), pages start at y 10
			/// + 40 + 10 = 60, and the 60×25 label sits at x 120, y 10 + (40 - 25) / 2 = 17.5.
			/// </summary>
			public ButtonBook ( Rect tBoockRect ) 
			{
				m_tPageMoveButtonRect.x = tBoockRect.x;
				m_tPageMoveButtonRect.y = tBoockRect.y;
				m_tPageMoveButtonRect.width = 100;
				m_tPageMoveButtonRect.height = 40;

				float fMarginW = 10.0f;

				m_tPageRect = m_tPageMoveButtonRect;
				m_tPageRect.y = ( m_tPageMoveButtonRect.y + m_tPageMoveButtonRect.height + fMarginW );

				m_tPageLabelRect = m_tPageMoveButtonRect;
				m_tPageLabelRect.width = 60;
				m_tPageLabelRect.height = 25;
				m_tPageLabelRect.x = m_tPageMoveButtonRect.x + m_tPageMoveButtonRect.width + fMarginW;
				m_tPageLabelRect.y = m_tPageMoveButtonRect.y + ( m_tPageMoveButtonRect.height - m_tPageLabelRect.height ) / 2.0f;
			
			}

			public int CreatePage ( bool bAutoPosition ) 
			{
				ButtonPage tPage = new ButtonPage ( m_tPageRect, bAutoPosition );

				m_tPageList.Add ( tPage );
				
				return ( m_tPageList.Count - 1 );
			}

			public bool DeletePage ( int nIndex ) 
			{ 
				if ( nIndex < 0 ||
					m_tPageList.Count <= nIndex )
					return false;

				m_tPageList.RemoveAt ( nIndex );

				// Keeps the current index valid: it is clamped to the last page, or to 0 when none
				// remain.
				if ( m_tPageList.Count <= m_nNowPageIndex )
					m_nNowPageIndex = Mathf.Max ( m_tPageList.Count - 1, 0 );
				
				return true;
			}

			public bool NextPage () 
			{
				// Returns true without moving when already on the last page, which includes an
				// empty list, since -1 <= 0.
				bool bTerminal = ( ( m_tPageList.Count - 1 ) <= m_nNowPageIndex ); 
				
				if ( bTerminal ) return true;

				m_nNowPageIndex++;

				return false;
			}

			public bool BackPage () 
			{
				bool bTerminal = ( m_nNowPageIndex == 0  ); 

				if ( bTerminal ) return true;

				m_nNowPageIndex--;

				return false;
			}

			public bool SetPage ( int nIndex ) 
			{ 
				if ( nIndex < 0 ||
					m_tPageList.Count <= nIndex )
					return false;

				m_nNowPageIndex = nIndex;
				
				return true;
			}

			public bool UpdateOnGUI ()
			{

				// Back and Next are in if/else, so at most one page change happens per frame. Next
				// sits 10 units right of the label, at x 190 in the example above.
				if ( GUI.Button ( m_tPageMoveButtonRect, "<<BackPage" ) )
				{
					BackPage ();
				}
				else
				{
					if ( GUI.Button ( new Rect ( m_tPageLabelRect.x + m_tPageLabelRect.width + 10.0f, m_tPageMoveButtonRect.y, m_tPageMoveButtonRect.width, m_tPageMoveButtonRect.height ), "NextPage>>" ) )
						NextPage ();
				}

				if ( GetPageNum () == 0 )
				{
					GUI.Button ( m_tPageLabelRect, "Nothing" ); 
					return false;
				}

				// Shows "current / last" as zero-based indices, so the first of 3 pages reads "0 /
				// 2". It is drawn as a button, and its click is ignored.
				GUI.Button ( m_tPageLabelRect, GetNowPageIndex ().ToString () + " / " + ( GetPageNum () - 1 ).ToString () );

				ButtonPage tNowPage = m_tPageList [ m_nNowPageIndex ];

				return tNowPage.UpdateOnGUI ();
			}

			public ButtonPage GetPage ( int nPageIndex ) 
			{
				if ( nPageIndex < 0 ||
					GetPageNum () <= nPageIndex )
					return null;

				return m_tPageList [ nPageIndex ];
			}

			public int GetPageNum () { return m_tPageList.Count; }

			public int GetNowPageIndex () { return m_nNowPageIndex; }

		}
	}
}

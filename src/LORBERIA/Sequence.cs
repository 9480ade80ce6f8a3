using System.Collections.Generic;
using UnityEngine;

namespace LORBERIA{

	//========================================
	//	クラス定義
	//========================================
	/// <summary>
	/// Sequence.
	/// </summary>
	public class Sequence : SystemBase {
	
		/// <summary>
		/// メンバ変数定義
		/// </summary>
		private object m_tParam;

		/// <summary>
		/// Subclasses read the parameter through GetParam.
		/// </summary>
		protected Sequence() : this( null ){}
		protected Sequence( object tParam ){ m_tParam = tParam; }

		/// <summary>
		/// Gets the parameter.
		/// </summary>
		/// <returns>The parameter.</returns>
		protected object GetParam(){ return m_tParam; }

		//========================================
		//	super seq event
		//========================================
		public virtual void OnInitialize	( Sequence tPreSeq ){}
		
		public virtual void OnUpdateSystem	(){}
		public virtual void OnUpdate		(){}
		public virtual void OnParallelUpdate(){}
		public virtual void OnFixedUpdate	(){}
		
		public virtual void OnGUI			(){}
		public virtual void OnUpdateSceneUI	(){}
		public virtual void OnParallelOnGUI	(){}
		
		public virtual void OnTerminate		(){}
		public virtual void OnSleep			( Sequence tChildSeq ){}
		public virtual void OnReturn		( Sequence tChildSeq ){}
		public virtual void OnMessage		( object tMes ){}
	}

	//========================================
	//	クラス定義
	//========================================
	/// <summary>
	/// Sequence manager.
	/// </summary>
	public class SequenceManager : SystemBase {

		/// <summary>
		/// メンバ変数定義
		/// </summary>
		private	Sequence				m_tNowSequence		= null;							//!< 現在の親シーケンス
		/// <summary>
		/// Used as a stack: index 0 is the root, and while the pool is non-empty the last entry is
		/// the current sequence in m_tNowSequence.
		/// </summary>
		private List<Sequence>			m_lstSequencePool	= new List<Sequence>();			//!< シーケンスプール
		private	bool					m_bEnable			= true;							//!< 稼動フラグ

		//========================================
		//	フレーム管理関連
		//========================================
		/// <summary>
		/// Updates the system.
		/// </summary>
		public void UpdateSystem()
		{
			lock( this ) {
				if( m_bEnable == false )											{ return; }			//!< 稼動フラグ
				if( m_tNowSequence == null )										{ return; }			//!< 実行セクエンスがない

				//========================================
				//	処理の実行
				//========================================
				m_tNowSequence.OnUpdateSystem();
				// Callbacks can call Remove or Change on this manager, since lock is reentrant on
				// the same thread. The current sequence may therefore be gone after each call.
				if( m_tNowSequence == null ) { return; }			// 関連判定
				m_tNowSequence.OnUpdate();

				if( m_tNowSequence == null ) { return; }			// 関連判定
				// Every pooled sequence, the current one included, gets a parallel update.
				for( int i = 0; i < m_lstSequencePool.Count; ++ i )
				{
					Sequence		seq = m_lstSequencePool[ i ];
					
					seq.OnParallelUpdate();
					
					// A parallel callback may add or remove sequences. Finding seq again keeps the
					// loop on the entry after it even if earlier entries shifted, and stops the
					// loop if seq itself was removed.
					i = m_lstSequencePool.IndexOf( seq );
					if( i < 0 ) { break; }
				}
			}
		}

		/// <summary>
		/// Updates the fixed system.
		/// </summary>
		public void UpdateFixedSystem()
		{
			lock( this ) {
				if( m_bEnable == false )											{ return; }			//!< 稼動フラグ
				if( m_tNowSequence == null )										{ return; }			//!< 実行セクエンスがない

				//========================================
				//	処理の実行
				//========================================
				m_tNowSequence.OnFixedUpdate();
			}
		}
		
		/// <summary>
		/// Updates the on GUI.
		/// </summary>
		public void UpdateOnGUI()
		{
			if( m_bEnable == false )											{ return; }			//!< 稼動フラグ
			if( m_tNowSequence == null )										{ return; }			//!< 実行セクエンスがない

			m_tNowSequence.OnGUI();

			// Same rule as in UpdateSystem for entries that a callback adds or removes.
			for( int i = 0; i < m_lstSequencePool.Count; ++ i )
			{
				Sequence		seq = m_lstSequencePool[ i ];
				seq.OnParallelOnGUI();
				
				i = m_lstSequencePool.IndexOf( seq );
				if( i < 0 ) { break; }
			}
		}

		//========================================
		//	シーケンス数の管理
		//========================================
		/// <summary>
		/// Add the specified tSeq.
		/// </summary>
		/// <param name="tSeq">T sequence.</param>
		public bool Add( Sequence tSeq )
		{
			lock( this ) {
				if( m_lstSequencePool.IndexOf( tSeq ) != -1 )
				{
					return false;
				}
			
				return AddTask( tSeq );
			}
		}

		/// <summary>
		/// Change the specified tSeq.
		/// </summary>
		/// <param name="tSeq">T sequence.</param>
		public bool Change( Sequence tSeq )
		{
			lock( this ) {
				if( tSeq == null ){
					return false;
				}
			
				return ChangeTask( tSeq );
			}
		}

		/// <summary>
		/// Remove this instance.
		/// </summary>
		public bool Remove()
		{
			lock( this ) {
				if( m_tNowSequence == null )
				{
					return false;
				}
				
			
				// Pops only the current sequence, so its parent resumes.
				return RemoveTask( m_tNowSequence );
			}
		}

		/// <summary>
		/// Removes at the specified tSeq.
		/// </summary>
		/// <param name="tSeq">T sequence.</param>
		public bool RemoveAt( Sequence tSeq )
		{
			lock( this ) {
				if( m_lstSequencePool.IndexOf( tSeq ) == -1 ){
					return false;
				}
			
				return RemoveTask( tSeq );
			}
		}

		/// <summary>
		/// Removes the index.
		/// </summary>
		/// <param name="nIndex">N index.</param>
		public bool RemoveIndex( int nIndex )
		{
			lock( this ) {
				if( nIndex < 0 ){
					return false;
				}
			
				if( m_lstSequencePool.Count <= nIndex ){
					return false;
				}
			
				Sequence	seq = m_lstSequencePool[ nIndex ];
			
				return RemoveTask( seq );
			}
		}

		/// <summary>
		/// Removes all.
		/// </summary>
		public bool RemoveAll()
		{
			lock( this ) {
				if( m_lstSequencePool.Count <= 0 ) { return false; }
			
				// Removing the root cascades to every entry above it and empties the pool.
				Sequence	seq = m_lstSequencePool[0];
			
				return RemoveTask( seq );
			}
		}

		//========================================
		//	メッセージの送信
		//========================================
		/// <summary>
		/// Sends the message.
		/// </summary>
		/// <param name="tSeq">T sequence.</param>
		/// <param name="tMes">T mes.</param>
		public bool SendMessage( Sequence tSeq, object tMes )
		{
			lock( this ) {
				if( m_lstSequencePool.IndexOf( tSeq ) == -1 ){
					return false;
				}
			
				
				tSeq.OnMessage( tMes );
			
				return true;
			}
		}
		
		/// <summary>
		/// Sends the message index.
		/// </summary>
		/// <param name="nIndex">N index.</param>
		/// <param name="tMes">T mes.</param>
		public bool SendMessageIndex( int nIndex, object tMes ){
			lock( this ) {
				if( nIndex < 0 ){
					return false;
				}
			
				if( m_lstSequencePool.Count <= nIndex ){
					return false;
				}
			
				Sequence	seq = m_lstSequencePool[ nIndex ];
				seq.OnMessage( tMes );
			
				return true;
			}
		}

		/// <summary>
		/// Sends the message parent.
		/// </summary>
		/// <param name="tSeq">T sequence.</param>
		/// <param name="tMes">T mes.</param>
		public bool SendMessageParent( Sequence tSeq, object tMes ){
			lock( this ) {
				int			nIndex = m_lstSequencePool.IndexOf( tSeq );
			
				// A sequence that is not pooled gives -2 and the root gives -1. Neither has a
				// parent, so both return false.
				nIndex -= 1;
			
				if( nIndex < 0 ){
					return false;
				}
			
				Sequence	seq = m_lstSequencePool[ nIndex ];
				
				seq.OnMessage( tMes );
			
				return true;
			}
		}

		/// <summary>
		/// Sends the message child.
		/// </summary>
		/// <param name="tSeq">T sequence.</param>
		/// <param name="tMes">T mes.</param>
		public bool SendMessageChild( Sequence tSeq, object tMes ){
			lock( this ) {
				int		nIndex = m_lstSequencePool.IndexOf( tSeq );
			
				if( nIndex < 0 ){
					return false;
				}
			
				// The current sequence is last, so it has no child.
				if( m_lstSequencePool.Count <= nIndex + 1 ){
					return false;
				}
			
				Sequence			seq = m_lstSequencePool[ nIndex + 1 ];
			
				seq.OnMessage( tMes );
			
				return true;
			}
		}

		//========================================
		//	取得セット
		//========================================
		/// <summary>
		/// Sets the enable.
		/// </summary>
		/// <param name="bFlag">If set to <c>true</c> flag.</param>
		public void SetEnable( bool bFlag )
		{
			m_bEnable = bFlag;
		}

		/// <summary>
		/// Gets the sequence number.
		/// </summary>
		public int GetSequenceNum()
		{
			return m_lstSequencePool.Count;
		}

		/// <summary>
		/// Gets the sequence index.
		/// </summary>
		/// <returns>The sequence index.</returns>
		/// <param name="tSeq">T sequence.</param>
		public int GetSequenceIndex( Sequence tSeq )
		{
			return m_lstSequencePool.IndexOf( tSeq );
		}

		/// <summary>
		/// Gets the now sequence.
		/// </summary>
		public Sequence GetNowSequence()
		{
			return m_tNowSequence;
		}

		/// <summary>
		/// Gets the sequence.
		/// </summary>
		/// <param name="nIndex">N index.</param>
		public Sequence GetSequence( int nIndex )
		{
			if( nIndex < 0 ){
				return null;
			}
		
			if( m_lstSequencePool.Count <= nIndex ){
				return null;
			}
		
			return m_lstSequencePool[nIndex];
		}

		//========================================
		//	プライベート関数
		//========================================
		/// <summary>
		/// シーケンスの追加
		/// </summary>
		/// <param name="tSeq">T sequence.</param>
		private bool AddTask( Sequence tSeq ){
			if( tSeq == null ){ return false; }
		
			if( m_lstSequencePool.IndexOf( tSeq ) != -1 ){ return false; }
		
			if( m_tNowSequence != null ){
				// The parent hears of the child before the push, so during OnSleep the pool and
				// current sequence still show the old state.
				m_tNowSequence.OnSleep( tSeq );
			}
		
			m_lstSequencePool.Add( tSeq );
			Sequence	tPreSeq = m_tNowSequence;
			m_tNowSequence = tSeq;
		
			// Runs after the switch, so GetNowSequence already returns tSeq inside OnInitialize.
			// tPreSeq is null for the first sequence.
			tSeq.OnInitialize( tPreSeq );
		
			return true;
		}		

		/// <summary>
		/// 指定したシーケンスへチェンジ（今動いている子シーケンスは破棄されます）
		/// </summary>
		/// <param name="tSeq">T sequence.</param>
		private bool ChangeTask( Sequence tSeq ){
			if( tSeq == null ){ return false; }
		
			if( m_tNowSequence == null )
			{
				// With nothing to replace, a change is a plain push.
				return Add( tSeq );
			}
		
			if( m_lstSequencePool.IndexOf( tSeq ) != -1 ){ return false; }
		
			// Only the top entry is replaced. Entries below it stay and are not notified, and
			// OnInitialize later receives the terminated sequence.
			m_tNowSequence.OnTerminate();
			m_lstSequencePool.Remove( m_tNowSequence );
		
			m_lstSequencePool.Add( tSeq );
		
			Sequence	tPreSeq = m_tNowSequence;
			m_tNowSequence = tSeq;
		
			tSeq.OnInitialize( tPreSeq );
		
			return true;
		}

		/// <summary>
		/// Removes the task.
		/// </summary>
		/// <param name="tSeq">T sequence.</param>
		private bool RemoveTask( Sequence tSeq ){
			if( tSeq == null ){ return false; }
		
			int			nStartIndex = m_lstSequencePool.IndexOf( tSeq );
		
			if( nStartIndex == -1 ){ return false; }
		
			// Runs Count - nStartIndex times and always takes the entry at nStartIndex, so tSeq
			// ends first and its children follow in push order. With four entries and tSeq at
			// index 1, indices 1, 2 and 3 are terminated and one entry remains.
			for( int i = m_lstSequencePool.Count - 1; nStartIndex <= i; -- i ){
				Sequence		seq = m_lstSequencePool[nStartIndex];
		
				seq.OnTerminate();
		
				m_lstSequencePool.RemoveAt( nStartIndex );
			}
		
			// When the pool empties there is nothing to resume, so no OnReturn is sent.
			int		nTailIndex = m_lstSequencePool.Count - 1;
			if( nTailIndex < 0 ){
				m_tNowSequence = null;
				return true;
			}
		
			// The new tail is the parent of tSeq. It becomes current again, and OnReturn receives
			// tSeq even if a deeper child was the last to end.
			m_tNowSequence = m_lstSequencePool[nTailIndex];
		
			m_tNowSequence.OnReturn( tSeq );
		
			return true;
		}
	}
}

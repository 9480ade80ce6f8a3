using UnityEngine;

using System;

namespace LORBERIA
{
	/// <summary>
	/// For each type, column 0 holds the newest value and higher depth indices hold older frames.
	/// </summary>
	public class DataBuffer < T > : SystemBase
	{
		T [,] m_buffer;

		T m_emptyData;

		/// <summary>
		/// The minimum type size is 1. but, if you inupt type size below 1, the class handle with minimum type 1.
		/// Also, if you input depth size below 1, the class received same rules. ( min size = 1 ) 
		/// </summary>
		/// <param name="typeSize">Type size.</param>
		public DataBuffer ( int typeSize, int depthSize, T emptyData )  
		{
			if ( typeSize < 1 )	
				typeSize = 1;

			if ( depthSize < 1 )
				depthSize = 1;

			m_buffer = new T [ typeSize, depthSize ];

			m_emptyData = emptyData;
		}
		
		public void UpdateSystem ( )
		{
			int nTypeSize = m_buffer.GetLength ( 0 );

			for ( int i = 0; i < nTypeSize; i++ )
			{
				int nDepthSize = m_buffer.GetLength ( 1 );

				// Walks from the deepest slot down so each value moves one step older before it is
				// overwritten, and the value in the last column drops out. With depth 3, [a, b, c]
				// becomes [empty, a, b].
				for ( int j = nDepthSize - 1; 0 < j; j-- )
				{
					m_buffer [ i, j ] = m_buffer [ i, j - 1 ];
				}

				m_buffer [ i, 0 ] = m_emptyData;
			}
		}

		public void Set ( int type, T data ) 
		{
			m_buffer [ type, 0 ] = data;
		}

		public T Get ( int type, int depth ) 
		{
			return m_buffer [ type, depth ];
		}

		/// <summary>
		/// A negative type clears every row. Otherwise only that row is cleared, and it must be in
		/// range or the array access throws.
		/// </summary>
		public void Clear ( int type = -1 ) 
		{
			if ( type < 0 )
			{
				int nTypeSize = m_buffer.GetLength ( 0 );
				
				for ( int i = 0; i < nTypeSize; i++ )
				{
					int nDepthSize = m_buffer.GetLength ( 1 );
					
					for ( int j = 0; j < nDepthSize; j++ )
					{
						m_buffer [ i, j ] = m_emptyData;
					}
				}
			}
			else
			{
				int nDepthSize = m_buffer.GetLength ( 1 );
				
				for ( int j = 0; j < nDepthSize; j++ )
				{
					m_buffer [ type, j ] = m_emptyData;
				}
			}
		}

		public int GetBufferSize ( ) 
		{
			return m_buffer.GetLength ( 0 );
		}
	}

}

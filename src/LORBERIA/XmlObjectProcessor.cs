using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System;

namespace LORBERIA
{
	/// <summary>
	/// XmlObjectProcessor.
	/// </summary>
	public class XmlObjectProcessor<T> where T : XmlObjectProcessor<T>, new()
	{
		public XmlObjectProcessor()
		{
		}

		/// <summary>
		/// Raises the init event
		/// </summary>
		protected virtual void	OnInit()
		{
		}

		/// <summary>
		/// Raises the load event.
		/// </summary>
		protected virtual void	OnLoad()
		{
		}
		
		/// <summary>
		/// Raises the save event.
		/// </summary>
		protected virtual void	OnSave()
		{
		}
		
		/// <summary>
		/// Load the specified path.
		/// </summary>
		/// <param name="path">Path.</param>
		/// <param name="resourceManager">Resource manager.</param>
		public static T Load( string path , ResourceManager resourceManager = null )
		{
			TextAsset textAsset = null;

			// Without a resource manager the asset comes from Resources, keyed by path.
			if( resourceManager == null )
			{
				textAsset = (Resources.Load( path, typeof( TextAsset ) )) as TextAsset;
			}
			else
			{
				textAsset = resourceManager.LoadAsset( path, typeof( TextAsset ), null ) as TextAsset;
			}
			
			return LoadFromTextAsset( textAsset );
		}
		
		/// <summary>
		/// Load the specified path and resourceManager with async.
		/// </summary>
		/// <param name="path">Path.</param>
		/// <param name="resourceManager">Resource manager.</param>
		/// <param name="callback">Callback.</param>
		public static void LoadAsync( string path , ResourceManager resourceManager , Action<bool , T> callback = null )
		{
			// resourceManager is required here. The callback's first argument is true on failure,
			// judged only by whether an object came back. The loader's isError is not consulted.
			resourceManager.LoadAsset( path , typeof( TextAsset ) , ( bool isError, UnityEngine.Object asset ) =>
			{
				TextAsset textAsset = asset as TextAsset;
				T ret = LoadFromTextAsset( textAsset );

				if( ret == null )
				{
					if( callback != null )
					{
						callback( true, null );
					}

					return;
				}

				if( callback != null )
				{
					callback( false , ret);
				}
			} );
		}

		/// <summary>
		/// Loads from text asset.
		/// </summary>
		/// <param name="textAsset">Text asset.</param>
		private static T LoadFromTextAsset( TextAsset textAsset )
		{
			T ret = null;
			
			// A missing asset yields null rather than an exception.
			if( textAsset == null )
			{
				return ret;
			}

			// T is the concrete derived type, so its members are what get read.
			XmlSerializer serializer = new XmlSerializer( typeof( T ) );
			
			using( var stringReader = new StringReader( textAsset.text ) ) 
			{
				ret = (T)serializer.Deserialize( stringReader );
				// OnLoad runs once the object is fully deserialized. Errors from Deserialize reach
				// the caller uncaught.
				ret.OnLoad();
			}
			
			return ret;
		}
	}

}

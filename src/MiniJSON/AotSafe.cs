/*
 * Enumerates any object that implements the non-generic IEnumerable. It finds that interface among
 * the object's interfaces, calls its GetEnumerator through reflection, and passes each element,
 * cast to T, to the action.
 */
using System;

namespace MiniJSON
{
	public class AotSafe
	{
		/// <summary>
		/// IEnumerableを実装したオブジェクトをリフレクション経由で列挙するためのラッパーメソッド
		/// </summary>
		public static void ForEach<T>(object enumerable, Action<T> action)
		{
			// A null source counts as empty, so the action is never called.
			if (enumerable == null)
			{
				return;
			}

			Type[] interfaces = enumerable.GetType().GetInterfaces();
			Type enumerable_type = null;
			if (interfaces != null)
			{
				for (int i = 0; i < interfaces.Length; i++)
				{
					if (interfaces[i] != null
					 && interfaces[i].IsGenericType == false
					 && interfaces[i].Equals(typeof(System.Collections.IEnumerable)))
					{
						enumerable_type = interfaces[i];
						break;
					}
				}
			}
			if (enumerable_type == null
			 && enumerable.GetType().Equals(typeof(System.Collections.IEnumerable)))
			{
				enumerable_type = enumerable.GetType();
			}
			if (enumerable_type == null)
			{
				throw new ArgumentException("Object does not implement IEnumerable interface", "enumerable");
			}

			// Looked up on the interface type rather than the concrete class, so an explicit
			// interface implementation is found as well.
			var get_enumerator_method_info = enumerable_type.GetMethod("GetEnumerator");
			if (get_enumerator_method_info == null)
			{
				throw new InvalidOperationException("Failed to get 'GetEnumberator()' method info from IEnumerable type");
			}
			var enumerator = (System.Collections.IEnumerator)null;
			try
			{
				enumerator = (System.Collections.IEnumerator)get_enumerator_method_info.Invoke(enumerable, null);
				if (enumerator is System.Collections.IEnumerator)
				{
					while (enumerator.MoveNext())
					{
						// An element that is not a T throws InvalidCastException and ends the
						// loop; the finally block still disposes the enumerator.
						action((T)enumerator.Current);
					}
				}
			}
			finally
			{
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
	}
}

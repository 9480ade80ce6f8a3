/*
 * Provides the import machinery that every server data class builds on. ImportDictionary runs the
 * subclass's ExecuteImportDictionary, then the OnImportDictionary hook, then notifies registered
 * listeners; Clear runs ExecuteClear and OnClear without notifying anyone. The protected TryImport
 * helpers look a key up with GetValue and convert it through TryConvert. They write to the ref
 * field only on success and return whether they did. Nested objects and lists go through
 * TryImportObject and TryImportObjectList, which call back into ImportDictionary on child
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Bom
{
	/// <summary>
	/// サーバーから受け取るデータの基底クラス.
	/// MiniJSON の値(数値は long / double, 配列は List, 連想配列は Dictionary)を派生クラスのフィールドに取り込む.
	/// キーが無い値、null、型の合わない値は取り込まず、フィールドの値をそのままにする.
	/// </summary>
	[System.Serializable]
	public class ServerDataBase
	{
		[NonSerialized]
		private List<Action> m_updateListeners = new List<Action>();

		/// <summary>
		/// 連想配列を取り込み、更新リスナーに知らせる
		/// </summary>
		public void ImportDictionary(IDictionary<string, object> dict)
		{
			if (dict == null)
			{
				return;
			}
			// Any other IDictionary implementation is copied into a Dictionary because
			// ExecuteImportDictionary takes that concrete type.
			ExecuteImportDictionary(dict as Dictionary<string, object> ?? new Dictionary<string, object>(dict));
			OnImportDictionary();
			NotifyUpdate();
		}

		/// <summary>
		/// 配列を取り込み、更新リスナーに知らせる
		/// </summary>
		private void ImportList(IList<object> list)
		{
			// Reached only from TryImportObject when a key holds an array; the subclass decides
			// what to do with it in OnImport.
			OnImport(list);
			NotifyUpdate();
		}

		public void Clear()
		{
			ExecuteClear();
			OnClear();
		}

		public void AddUpdateListener(Action listener)
		{
			// The same delegate can be added more than once and is then called once per
			// registration; RemoveUpdateListener removes one registration at a time.
			m_updateListeners.Add(listener);
		}

		public void RemoveUpdateListener(Action listener)
		{
			m_updateListeners.Remove(listener);
		}

		private void NotifyUpdate()
		{
			// Iterating over a copy lets a listener add or remove listeners during the callback
			// without breaking the loop.
			foreach (var listener in m_updateListeners.ToArray())
			{
				listener();
			}
		}

		protected virtual void ExecuteImportDictionary(Dictionary<string, object> dict)
		{
		}

		protected virtual void ExecuteClear()
		{
		}

		protected virtual void OnImportDictionary()
		{
		}

		protected virtual void OnClear()
		{
		}

		/// <summary>
		/// 値が配列で届いた時に呼ばれる
		/// </summary>
		protected virtual void OnImport(IList<object> list)
		{
		}

		protected bool TryImportInt(IDictionary<string, object> dict, string key, ref int value)
		{
			return TryConvert(GetValue(dict, key), ref value);
		}

		protected bool TryImportLong(IDictionary<string, object> dict, string key, ref long value)
		{
			return TryConvert(GetValue(dict, key), ref value);
		}

		protected bool TryImportFloat(IDictionary<string, object> dict, string key, ref float value)
		{
			return TryConvert(GetValue(dict, key), ref value);
		}

		protected bool TryImportBool(IDictionary<string, object> dict, string key, ref bool value)
		{
			return TryConvert(GetValue(dict, key), ref value);
		}

		protected bool TryImportString(IDictionary<string, object> dict, string key, ref string value)
		{
			return TryConvert(GetValue(dict, key), ref value);
		}

		/// <summary>
		/// UNIX時間(秒)を UTC の DateTime として取り込む
		/// </summary>
		protected bool TryImportDateTime(IDictionary<string, object> dict, string key, ref DateTime value)
		{
			long unixTime = 0;
			if (!TryConvert(GetValue(dict, key), ref unixTime))
			{
				return false;
			}
			// Seconds are added to the UTC epoch; for example, 86400 gives midnight UTC one day
			// after the epoch, and a negative value lands before it.
			value = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTime);
			return true;
		}

		/// <summary>
		/// 連想配列か配列をオブジェクトに取り込む. オブジェクトが無ければ作る
		/// </summary>
		protected bool TryImportObject<T>(IDictionary<string, object> dict, string key, ref T value) where T : ServerDataBase, new()
		{
			var obj = GetValue(dict, key);
			var objDict = obj as IDictionary<string, object>;
			var objList = obj as IList<object>;
			// Anything other than an object or array, including a missing key, leaves value
			// untouched, even when value is null.
			if (objDict == null && objList == null)
			{
				return false;
			}
			if (value == null)
			{
				value = new T();
			}
			ServerDataBase data = value;
			if (objDict != null)
			{
				data.ImportDictionary(objDict);
			}
			else
			{
				data.ImportList(objList);
			}
			return true;
		}

		protected bool TryImportObjectList<T>(IDictionary<string, object> dict, string key, ref List<T> value) where T : ServerDataBase, new()
		{
			return TryImportObjectList(GetValue(dict, key) as IList<object>, ref value);
		}

		/// <summary>
		/// 連想配列の配列をオブジェクトのリストに取り込む(リストの中身は入れ替わる)
		/// </summary>
		protected bool TryImportObjectList<T>(IList<object> list, ref List<T> value) where T : ServerDataBase, new()
		{
			if (list == null)
			{
				return false;
			}
			var result = new List<T>();
			// Items that are not JSON objects are skipped, so [{...}, 5, {...}] yields two
			// entries. Each entry is a new T, never a reused one.
			foreach (var item in list)
			{
				var itemDict = item as IDictionary<string, object>;
				if (itemDict != null)
				{
					var data = new T();
					data.ImportDictionary(itemDict);
					result.Add(data);
				}
			}
			SetList(ref value, result);
			// Returns true whenever the key held an array, even if no entry could be imported and
			// the list ends up empty.
			return true;
		}

		protected bool TryImportIntList(IDictionary<string, object> dict, string key, ref List<int> value)
		{
			return TryImportValueList(dict, key, ref value);
		}

		protected bool TryImportStringList(IDictionary<string, object> dict, string key, ref List<string> value)
		{
			return TryImportValueList(dict, key, ref value);
		}

		/// <param name="clear">true なら取り込む前に中身を消す</param>
		protected bool TryImportIntDictionary(IDictionary<string, object> dict, string key, ref Dictionary<string, int> value, bool clear)
		{
			return TryImportValueDictionary(dict, key, ref value, clear);
		}

		/// <param name="clear">true なら取り込む前に中身を消す</param>
		protected bool TryImportStringDictionary(IDictionary<string, object> dict, string key, ref Dictionary<string, string> value, bool clear)
		{
			return TryImportValueDictionary(dict, key, ref value, clear);
		}

		private static bool TryImportValueList<T>(IDictionary<string, object> dict, string key, ref List<T> value)
		{
			var list = GetValue(dict, key) as IList<object>;
			if (list == null)
			{
				return false;
			}
			var result = new List<T>();
			foreach (var item in list)
			{
				T v = default(T);
				if (TryConvert(item, ref v))
				{
					result.Add(v);
				}
			}
			SetList(ref value, result);
			return true;
		}

		private static bool TryImportValueDictionary<T>(IDictionary<string, object> dict, string key, ref Dictionary<string, T> value, bool clear)
		{
			var source = GetValue(dict, key) as IDictionary<string, object>;
			if (source == null)
			{
				return false;
			}
			if (value == null)
			{
				value = new Dictionary<string, T>();
			}
			// Without clear, keys already in the dictionary but absent from the new data are kept,
			// and matching keys are overwritten.
			if (clear)
			{
				value.Clear();
			}
			foreach (var pair in source)
			{
				T v = default(T);
				if (TryConvert(pair.Value, ref v))
				{
					value[pair.Key] = v;
				}
			}
			return true;
		}

		// 既存のリストがあればその中身を入れ替える(リストを持っている側の参照を保つ)
		private static void SetList<T>(ref List<T> value, List<T> items)
		{
			if (value == null)
			{
				value = items;
				return;
			}
			value.Clear();
			value.AddRange(items);
		}

		private static object GetValue(IDictionary<string, object> dict, string key)
		{
			object obj;
			// A missing key, a null dictionary and a key mapped to null all come back as null,
			// which every caller here treats as nothing to import.
			if (dict == null || !dict.TryGetValue(key, out obj))
			{
				return null;
			}
			return obj;
		}

		private static bool TryConvert<T>(object obj, ref T value)
		{
			if (obj == null)
			{
				return false;
			}
			try
			{
				// MiniJSON numbers arrive as long or double and are converted to the field type.
				// For example, a long 3000000000 into int throws OverflowException and returns
				// false, and a double 2.5 into int rounds to the even value 2.
				value = (T)Convert.ChangeType(obj, typeof(T), CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception)
			{
				// Any failed conversion leaves value as it was, so a value that does not fit never
				// overwrites an existing field.
				return false;
			}
		}
	}
}

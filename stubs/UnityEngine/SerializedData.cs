// Part of the stand-in for Unity: which fields are serialized (public or [SerializeField], of a serializable type),
// and how they are defaulted (no null strings, arrays, lists or [Serializable] objects) and deep-copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class SerializedData
	{
		/// <summary>
		/// Nested [Serializable] objects are created and filled in only down to this depth; Unity's
		/// serializer stops at a depth limit of 10.
		/// </summary>
		const int MaxDepth = 7;
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		internal static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] fields;
			lock (s_fields)
			{
				if (s_fields.TryGetValue(type, out fields)) { return fields; }
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) { continue; }
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) { continue; }
					if (!IsSerializable(f.FieldType, false)) { continue; }
					list.Add(f);
				}
			}
			fields = list.ToArray();
			lock (s_fields) { s_fields[type] = fields; }
			return fields;
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static bool IsSerializable(Type t, bool element)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) { return true; }
			if (typeof(Object).IsAssignableFrom(t)) { return true; }
			if (t.IsArray) { return !element && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), true); }
			if (IsList(t)) { return !element && IsSerializable(t.GetGenericArguments()[0], true); }
			return IsPlain(t);
		}

		// [Serializable] なクラス・構造体 (UnityEngine.Object でも System のものでもない)
		internal static bool IsPlain(Type t)
		{
			if (!t.IsDefined(typeof(SerializableAttribute), false)) { return false; }
			if (t.IsPrimitive || t.IsEnum || t.IsAbstract || t.IsInterface || t.IsGenericType || t == typeof(string)) { return false; }
			if (typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t)) { return false; }
			return t.Namespace == null || !t.Namespace.StartsWith("System");
		}

		static bool IsEngineValue(Type t) { return t.IsValueType && t.Assembly == typeof(Object).Assembly; }

		internal static object Create(Type type)
		{
			try { return Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
		}

		//------------------------------------------------
		// 既定値: null の文字列・配列・リスト・[Serializable] オブジェクトを作る
		internal static void Normalize(object target) { Normalize(target, 0); }

		static void Normalize(object target, int depth)
		{
			if (depth > MaxDepth) { return; }
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				Type t = f.FieldType;
				if (t.IsPrimitive || t.IsEnum || IsEngineValue(t) || typeof(Object).IsAssignableFrom(t)) { continue; }
				object value = f.GetValue(target);
				object normalized = NormalizeValue(value, t, depth);
				if (!ReferenceEquals(value, normalized) || t.IsValueType) { f.SetValue(target, normalized); }
			}
		}

		static object NormalizeValue(object value, Type t, int depth)
		{
			if (t == typeof(string)) { return value ?? string.Empty; }
			if (t.IsArray)
			{
				Array array = (Array)value ?? Array.CreateInstance(t.GetElementType(), 0);
				if (IsPlain(t.GetElementType()))
				{
					for (int i = 0; i < array.Length; ++i) { array.SetValue(NormalizeValue(array.GetValue(i), t.GetElementType(), depth + 1), i); }
				}
				return array;
			}
			if (IsList(t))
			{
				IList list = (IList)value ?? (IList)Activator.CreateInstance(t);
				Type element = t.GetGenericArguments()[0];
				if (IsPlain(element))
				{
					for (int i = 0; i < list.Count; ++i) { list[i] = NormalizeValue(list[i], element, depth + 1); }
				}
				return list;
			}
			if (IsPlain(t))
			{
				if (depth >= MaxDepth) { return value; }
				object obj = value ?? Create(t);
				Normalize(obj, depth + 1);
				return obj;
			}
			return value;
		}

		//------------------------------------------------
		// 深いコピー: 対応表 map にある参照はコピー先に置き換える
		internal static void CopyFields(object source, object destination, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(source.GetType()))
			{
				object value = CopyValue(f.GetValue(source), map);
				// Unity's serializer copies a null array or list as an empty one
				if (value == null && (f.FieldType.IsArray || IsList(f.FieldType)))
				{
					value = f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType);
				}
				f.SetValue(destination, value);
			}
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null) { return null; }
			Type t = value.GetType();
			if (value is Object)
			{
				object mapped;
				return map.TryGetValue(value, out mapped) ? mapped : value;
			}
			if (t.IsPrimitive || t.IsEnum || value is string || IsEngineValue(t)) { return value; }
			if (t.IsArray)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; ++i) { copy.SetValue(CopyValue(source.GetValue(i), map), i); }
				return copy;
			}
			if (IsList(t))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) { copy.Add(CopyValue(item, map)); }
				return copy;
			}
			if (!IsPlain(t)) { return value; }
			object obj = Create(t);
			CopyFields(value, obj, map);
			return obj;
		}
	}
}

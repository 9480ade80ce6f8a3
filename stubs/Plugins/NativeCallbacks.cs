// Part of the plug-in stand-ins: what an SDK's native side answers comes back on a later frame, as on a device,
// from the Update of a hidden object; and the SendMessage by object name that such SDKs answer with.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Plugins
{
	internal class NativeCallbacks : MonoBehaviour
	{
		static NativeCallbacks s_instance;
		readonly List<Action> m_queue = new List<Action>();

		/// <summary>Runs the action on a later frame.</summary>
		internal static void Post(Action action)
		{
			if (!s_instance)
			{
				s_instance = new GameObject("NativeCallbacks").AddComponent<NativeCallbacks>();
			}
			s_instance.m_queue.Add(action);
		}

		/// <summary>On a later frame, sends the message to the object of that name, if there is one.</summary>
		internal static void PostMessage(string objectName, string methodName, string message)
		{
			Post(() => Send(objectName, methodName, message));
		}

		/// <summary>Sends the message to the object of that name, if there is one.</summary>
		internal static void Send(string objectName, string methodName, string message)
		{
			GameObject go = objectName == null ? null : GameObject.Find(objectName);
			if (go)
			{
				go.SendMessage(methodName, message, SendMessageOptions.DontRequireReceiver);
			}
		}

		void Update()
		{
			Action[] actions = m_queue.ToArray();
			m_queue.Clear();
			foreach (Action action in actions)
			{
				action();
			}
		}
	}
}

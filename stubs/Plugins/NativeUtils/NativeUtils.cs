// Stand-in for the studio's device bridge Jp.Garvetra.Unity.NativeUtils, written from the game's callers.
// The network is reachable; the free storage is the real free space where the save data lives; the OS version is the
// host's; the clipboard keeps what was set; toasts and shares are logged; local notifications are logged and kept
// until removed; the push token is one made up for the run, the same for each sender. Callbacks come on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using Plugins;
using UnityEngine;

namespace Jp.Garvetra.Unity
{
	public static class NativeUtils
	{
		public class Notification
		{
			public string title;
			public string message;
			public DateTime date;
		}

		/// <summary>The local notifications set and not removed, by id.</summary>
		public static readonly Dictionary<int, Notification> notifications = new Dictionary<int, Notification>();

		static string s_clipBoard = string.Empty;

		public static NetworkReachability GetInternetReachability() { return Application.internetReachability; }

		public static long GetStorageAvailableSize() { return new DriveInfo(Application.persistentDataPath).AvailableFreeSpace; }

		public static string GetOSVersion() { return Environment.OSVersion.Version.Major.ToString(); }

		public static void SetClipBoard(string text) { s_clipBoard = text ?? string.Empty; }

		public static void GetClipBoard(Action<string> callback)
		{
			string text = s_clipBoard;
			NativeCallbacks.Post(() => callback(text));
		}

		public static void Toast(string message, bool isLong) { Debug.Log("NativeUtils.Toast: " + message); }

		public static void Share(string message, string url, bool option, Action<string> callback)
		{
			Debug.Log("NativeUtils.Share: " + message + " " + url);
			if (callback != null) NativeCallbacks.Post(() => callback(string.Empty));
		}

		public static void SetNotification(int id, string title, string message, DateTime date)
		{
			Debug.Log("NativeUtils.SetNotification: " + id + " " + date.ToString("u") + " " + message);
			notifications[id] = new Notification { title = title, message = message, date = date };
		}

		public static void RemoveNotification(int id) { notifications.Remove(id); }

		static readonly string s_deviceToken = Guid.NewGuid().ToString("N");

		public static void GetDeviceToken(MonoBehaviour owner, string senderId, Action<string> callback)
		{
			NativeCallbacks.Post(() => callback(s_deviceToken));
		}
	}
}

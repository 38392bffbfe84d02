// Stands in for Unity's engine: the analytics and ads services and the Android Java bridge.
// Own code, written from what the game's scripts and the console start call and the engine's documented behaviour.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		/// <summary>Prints one line: the event name, then each key=value in the dictionary's order.</summary>
		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			StringBuilder line = new StringBuilder("analytics: ").Append(customEventName);
			if (eventData != null)
			{
				foreach (KeyValuePair<string, object> pair in eventData)
					line.Append(' ').Append(pair.Key).Append('=').Append(string.Format(CultureInfo.InvariantCulture, "{0}", pair.Value));
			}
			Console.Out.WriteLine(line.ToString());
		}
	}
}

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	/// <summary>A plain ad service: every ad is ready once initialized and is watched to the end at once.</summary>
	public static class Advertisement
	{
		public static bool isInitialized { get; private set; }

		public static void Initialize(string gameId)
		{
			isInitialized = true;
		}

		public static bool IsReady(string placementId)
		{
			return isInitialized;
		}

		public static void Show(string placementId, ShowOptions options)
		{
			Console.Out.WriteLine("ad: " + placementId + " shown");
			if (options != null && options.resultCallback != null)
				options.resultCallback(ShowResult.Finished);
		}
	}
}

namespace UnityEngine
{
	/// <summary>The Java bridge: static calls are kept, by method name, for the console start to play the activity.</summary>
	public class AndroidJavaClass
	{
		private static readonly Dictionary<string, object[]> sLastArguments = new Dictionary<string, object[]>();
		private readonly string mClassName;

		public AndroidJavaClass(string className)
		{
			mClassName = className;
		}

		public void CallStatic(string methodName, params object[] args)
		{
			sLastArguments[methodName] = args == null ? new object[0] : (object[])args.Clone();
		}

		/// <summary>The arguments of the last static call of that method; null when never called.</summary>
		public static object[] LastArguments(string methodName)
		{
			return sLastArguments.TryGetValue(methodName, out object[] args) ? (object[])args.Clone() : null;
		}

		internal static void Reset()
		{
			sLastArguments.Clear();
		}
	}
}

// Stands in for Unity's engine player: the world of objects, scenes, the frame loop, script
// messages, the serializer's copies, time, application, input, screen and resources.
// Own code, written from what the game's scripts and the console start call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Engine components whose time runs with the frame (audio, animation, particles).</summary>
	internal interface ITicking
	{
		void Tick(float deltaTime);
	}

	/// <summary>
	/// The player that the console start drives: scenes by index, one frame at a time.
	/// </summary>
	public static class Engine
	{
		/// <summary>
		/// Every frame advances exactly 0.02 s: Time.deltaTime is fixed at this value and
		/// FixedUpdate runs once per frame, while in Unity deltaTime follows real frame time and
		/// FixedUpdate may run zero or several times a frame.
		/// </summary>
		public const float FrameTime = 0.02f;

		private static readonly List<GameObject> sObjects = new List<GameObject>();
		private static readonly List<Component> sLive = new List<Component>();
		private static readonly List<Object> sToDestroy = new List<Object>();
		private static readonly Dictionary<int, Action> sScenes = new Dictionary<int, Action>();
		private static readonly List<(MonoBehaviour target, string method, float time)> sInvokes = new List<(MonoBehaviour, string, float)>();
		private static bool sBuilding;
		private static int sPendingLevel = -1;

		/// <summary>Set by Application.Quit: the start ends.</summary>
		public static bool QuitRequested { get; internal set; }

		public static void RegisterScene(int index, Action build)
		{
			sScenes[index] = build;
		}

		/// <summary>Clears the whole world, time and input, keeping the registered scenes.</summary>
		public static void Reset()
		{
			foreach (GameObject go in sObjects)
			{
				go.mDestroyed = true;
				foreach (Component c in go.mComponents)
					c.mDestroyed = true;
			}
			sObjects.Clear();
			sLive.Clear();
			sToDestroy.Clear();
			sInvokes.Clear();
			sPendingLevel = -1;
			QuitRequested = false;
			Time.time = 0;
			Input.Reset();
			Physics.Reset();
			AndroidJavaClass.Reset();
		}

		/// <summary>Makes a game object a prefab: kept out of the scene, never awoken nor found.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			go.mPrefab = true;
			return go;
		}

		/// <summary>Active and inactive objects of the scene, prefabs left out, oldest first.</summary>
		public static List<GameObject> SceneObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in sObjects)
			{
				if (go.InScene)
					list.Add(go);
			}
			return list;
		}

		public static void LoadLevelNow(int index)
		{
			foreach (GameObject go in sObjects.ToArray())
			{
				if (!go.mDestroyed && !go.transform.root.gameObject.mPersistent && go.transform.parent == null)
					destroyNow(go);
			}
			sBuilding = true;
			try
			{
				sScenes[index]();
			}
			finally
			{
				sBuilding = false;
			}
			foreach (GameObject go in sObjects.ToArray())
			{
				if (go.transform.parent == null && !go.mPersistent)
					Refresh(go);
			}
			foreach (Component c in sLive.ToArray())
			{
				if (c.gameObject.transform.root.gameObject.mPersistent && c.mEnabledCalled)
					Messages.Send(c, "OnLevelWasLoaded", new object[] { index });
			}
			processDestroys();
		}

		internal static void RequestLoad(int index)
		{
			sPendingLevel = index;
		}

		/// <summary>
		/// The messages sent each frame are Start, FixedUpdate, Update, any due Invoke calls and
		/// OnGUI; LateUpdate is never sent, unlike in Unity.
		/// </summary>
		public static void RunFrame()
		{
			Input.BeginFrame();
			foreach (Component c in sLive.ToArray())
			{
				if (c.mEnabledCalled && !c.mStarted)
				{
					c.mStarted = true;
					Messages.Send(c, "Start", null);
				}
			}
			sendToStarted("FixedUpdate");
			Physics.Step(FrameTime);
			sendToStarted("Update");
			foreach (var invoke in sInvokes.ToArray())
			{
				if (invoke.time <= Time.time + 1e-4f)
				{
					sInvokes.Remove(invoke);
					if (!invoke.target.mDestroyed)
						Messages.Send(invoke.target, invoke.method, null);
				}
			}
			foreach (Component c in sLive.ToArray())
			{
				if (c.mEnabledCalled && c is ITicking ticking)
					ticking.Tick(FrameTime);
			}
			sendToStarted("OnGUI");
			processDestroys();
			if (sPendingLevel >= 0)
			{
				int level = sPendingLevel;
				sPendingLevel = -1;
				LoadLevelNow(level);
			}
			Time.time += FrameTime;
		}

		/// <summary>Runs frames for that much game time.</summary>
		public static void Run(float seconds)
		{
			int frames = Mathf.RoundToInt(seconds / FrameTime);
			for (int i = 0; i < frames && !QuitRequested; i++)
				RunFrame();
		}

		private static void sendToStarted(string message)
		{
			foreach (Component c in sLive.ToArray())
			{
				if (c.mEnabledCalled && c.mStarted)
					Messages.Send(c, message, null);
			}
		}

		internal static void Register(GameObject go)
		{
			sObjects.Add(go);
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay)
		{
			sInvokes.Add((target, method, Time.time + delay));
		}

		/// <summary>
		/// Brings each component of the object's tree to its state: Awake once when its object is first
		/// active in the scene, then OnEnable or OnDisable as its object and itself go on and off.
		/// </summary>
		internal static void Refresh(GameObject go)
		{
			if (sBuilding || go.mDestroyed)
				return;
			foreach (Component c in go.mComponents.ToArray())
			{
				bool active = go.InScene && go.activeInHierarchy;
				if (active && !c.mAwoken)
				{
					c.mAwoken = true;
					Messages.Send(c, "Awake", null);
					active = go.InScene && go.activeInHierarchy;
				}
				bool live = active && c.IsEnabled && !c.mDestroyed;
				if (live && !c.mEnabledCalled)
				{
					c.mEnabledCalled = true;
					sLive.Add(c);
					Messages.Send(c, "OnEnable", null);
				}
				else if (!live && c.mEnabledCalled)
				{
					c.mEnabledCalled = false;
					sLive.Remove(c);
					Messages.Send(c, "OnDisable", null);
				}
			}
			foreach (Transform child in go.transform.mChildren.ToArray())
				Refresh(child.gameObject);
		}

		internal static void QueueDestroy(Object obj)
		{
			if (obj != null && !sToDestroy.Contains(obj))
				sToDestroy.Add(obj);
		}

		private static void processDestroys()
		{
			while (sToDestroy.Count > 0)
			{
				Object obj = sToDestroy[0];
				sToDestroy.RemoveAt(0);
				if (obj.mDestroyed)
					continue;
				if (obj is GameObject go)
				{
					go.transform.Detach();
					destroyNow(go);
				}
				else if (obj is Component c)
				{
					destroyComponent(c);
					c.gameObject.mComponents.Remove(c);
				}
			}
		}

		private static void destroyNow(GameObject go)
		{
			foreach (Transform child in go.transform.mChildren.ToArray())
				destroyNow(child.gameObject);
			foreach (Component c in go.mComponents)
				destroyComponent(c);
			go.mDestroyed = true;
			sObjects.Remove(go);
		}

		private static void destroyComponent(Component c)
		{
			if (c.mEnabledCalled)
			{
				c.mEnabledCalled = false;
				sLive.Remove(c);
				Messages.Send(c, "OnDisable", null);
			}
			if (c.mAwoken)
				Messages.Send(c, "OnDestroy", null);
			c.mDestroyed = true;
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = copyTree(source, null, map);
			foreach (var pair in map)
			{
				if (pair.Key is Component from && !(from is Transform))
					Serializer.CopyFields(from, (Component)pair.Value, map);
			}
			if (position.HasValue)
			{
				copy.transform.position = position.Value;
				copy.transform.rotation = rotation;
			}
			Refresh(copy);
			return original is GameObject ? copy : (Object)map[original];
		}

		private static GameObject copyTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(parent == null ? source.name + "(Clone)" : source.name);
			copy.tag = source.tag;
			copy.mActiveSelf = source.mActiveSelf;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			if (parent != null)
				copy.transform.SetParentLocal(parent);
			foreach (Component c in source.mComponents)
			{
				if (c is Transform)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform.mChildren)
				copyTree(child.gameObject, copy.transform, map);
			return copy;
		}
	}

	/// <summary>Copies serialized fields as Unity's serializer would.</summary>
	internal static class Serializer
	{
		private static readonly Dictionary<Type, List<FieldInfo>> sFields = new Dictionary<Type, List<FieldInfo>>();

		internal static List<FieldInfo> SerializedFields(Type type)
		{
			if (sFields.TryGetValue(type, out List<FieldInfo> list))
				return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
						list.Add(f);
				}
			}
			sFields[type] = list;
			return list;
		}

		private static bool isSerializableClass(Type t)
		{
			return t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray
				&& t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
		}

		/// <summary>No serialized array, list or [Serializable] object is left null.</summary>
		internal static void FillDefaults(object target)
		{
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) != null)
					continue;
				Type t = f.FieldType;
				if (t.IsArray)
					f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
					f.SetValue(target, Activator.CreateInstance(t));
				else if (isSerializableClass(t) && t.GetConstructor(Type.EmptyTypes) != null)
				{
					object value = Activator.CreateInstance(t);
					FillDefaults(value);
					f.SetValue(target, value);
				}
			}
		}

		internal static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
				f.SetValue(to, copyValue(f.GetValue(from), map));
		}

		private static object copyValue(object value, Dictionary<object, object> map)
		{
			if (value == null)
				return null;
			if (value is Object)
				return map.TryGetValue(value, out object mapped) ? mapped : value;
			Type t = value.GetType();
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(copyValue(array.GetValue(i), map), i);
				return copy;
			}
			if (value is System.Collections.IList list && t.IsGenericType)
			{
				System.Collections.IList copy = (System.Collections.IList)Activator.CreateInstance(t);
				foreach (object item in list)
					copy.Add(copyValue(item, map));
				return copy;
			}
			if (isSerializableClass(t))
			{
				object copy = Activator.CreateInstance(t, true);
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}

	/// <summary>Script messages, found by name whether public or private.</summary>
	internal static class Messages
	{
		private static readonly Dictionary<(Type, string), MethodInfo> sMethods = new Dictionary<(Type, string), MethodInfo>();

		private static MethodInfo find(Type type, string name)
		{
			if (sMethods.TryGetValue((type, name), out MethodInfo method))
				return method;
			for (Type t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length <= 1)
					{
						method = m;
						break;
					}
				}
			}
			sMethods[(type, name)] = method;
			return method;
		}

		internal static void Send(Component c, string name, object[] args)
		{
			if (!(c is MonoBehaviour))
				return;
			MethodInfo m = find(c.GetType(), name);
			if (m == null)
				return;
			ParameterInfo[] parameters = m.GetParameters();
			object[] callArgs = parameters.Length == 0 ? null : new object[] { args != null && args.Length > 0 ? args[0] : null };
			try
			{
				// An exception thrown by a script message is rethrown with its own stack and ends
				// the frame, while Unity logs it and goes on with the other scripts.
				m.Invoke(c, callArgs);
			}
			catch (TargetInvocationException e)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		internal static void SendToObject(GameObject go, string name, object[] args)
		{
			foreach (Component c in go.mComponents.ToArray())
				Send(c, name, args);
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }

		public static float deltaTime
		{
			get { return Engine.FrameTime; }
		}
	}

	public static class Application
	{
		/// <summary>
		/// This path is settable and "." by default here, while in Unity it is read-only and set by
		/// the platform.
		/// </summary>
		public static string persistentDataPath { get; set; } = ".";

		public static void LoadLevel(int index)
		{
			Engine.RequestLoad(index);
		}

		public static void Quit()
		{
			Engine.QuitRequested = true;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width
		{
			// The screen size is fixed at 1080 by 1920 pixels whatever the display, unlike Unity,
			// which reports the actual screen.
			get { return 1080; }
		}

		public static int height
		{
			get { return 1920; }
		}

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
		public int tapCount;
	}

	/// <summary>Device input, fed by the start between frames.</summary>
	public static class Input
	{
		private static bool sDown;
		private static bool sWasDown;
		private static Vector2 sPosition;
		private static Vector2 sLastPosition;
		private static Touch[] sTouches = new Touch[0];
		private static readonly HashSet<string> sButtons = new HashSet<string>();

		/// <summary>
		/// Acceleration is settable by the start and reads (0, 0, -1) until set, while Unity's is
		/// read-only and comes from the device.
		/// </summary>
		public static Vector3 acceleration { get; set; } = new Vector3(0, 0, -1);

		public static int touchCount
		{
			get { return sTouches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])sTouches.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			return sTouches[index];
		}

		/// <summary>
		/// Any button name is accepted and reads false until set, while Unity throws for a name not
		/// set up in its input manager.
		/// </summary>
		public static bool GetButton(string buttonName)
		{
			return sButtons.Contains(buttonName);
		}

		/// <summary>Puts a finger down, or moves it, at pixel position.</summary>
		public static void SetTouch(Vector2 position)
		{
			sDown = true;
			sPosition = position;
		}

		public static void ReleaseTouch()
		{
			sDown = false;
		}

		public static void SetButton(string buttonName, bool pressed)
		{
			if (pressed)
				sButtons.Add(buttonName);
			else
				sButtons.Remove(buttonName);
		}

		internal static void Reset()
		{
			sDown = sWasDown = false;
			sTouches = new Touch[0];
			sButtons.Clear();
			acceleration = new Vector3(0, 0, -1);
		}

		/// <summary>
		/// At most one finger is reported, always with a tap count of 1, while Unity tracks several
		/// touches and counts real taps.
		/// </summary>
		internal static void BeginFrame()
		{
			if (sDown || sWasDown)
			{
				Touch touch = new Touch();
				touch.position = sPosition;
				touch.tapCount = 1;
				touch.deltaPosition = sWasDown ? sPosition - sLastPosition : Vector2.zero;
				if (!sDown)
					touch.phase = TouchPhase.Ended;
				else if (!sWasDown)
					touch.phase = TouchPhase.Began;
				else
					touch.phase = touch.deltaPosition.magnitude > 0 ? TouchPhase.Moved : TouchPhase.Stationary;
				sTouches = new Touch[] { touch };
			}
			else
			{
				sTouches = new Touch[0];
			}
			sWasDown = sDown;
			sLastPosition = sPosition;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; private set; }

		public TextAsset(string text)
		{
			this.text = text;
		}
	}

	public static class Resources
	{
		/// <summary>The Resources folder that ships beside the build.</summary>
		public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>
		/// Only text files are loaded, each read from the path plus ".txt" as a TextAsset, while
		/// Unity loads assets of any type from its built Resources.
		/// </summary>
		public static Object Load(string path)
		{
			string file = Path.Combine(folder, path + ".txt");
			return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) : null;
		}
	}
}

// Stands in for Unity's engine: audio, animation, particles, meshes, renderers, textures and text meshes.
// Own code, written from what the game's scripts and the console start call and the engine's documented behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		private readonly float mLength;

		public AudioClip(string name, float length)
		{
			this.name = name;
			mLength = length;
		}

		public float length
		{
			get { return mLength; }
		}
	}

	public class AudioSource : Behaviour, ITicking
	{
		[SerializeField] private AudioClip mClip;
		[SerializeField] private bool mLoop;
		[SerializeField] private float mPitch = 1;
		private bool mPlaying;
		private float mElapsed;

		public AudioClip clip
		{
			get { return mClip; }
			set { mClip = value; }
		}

		public bool loop
		{
			get { return mLoop; }
			set { mLoop = value; }
		}

		public float pitch
		{
			get { return mPitch; }
			set { mPitch = value; }
		}

		public bool isPlaying
		{
			get { return mPlaying; }
		}

		public void Play()
		{
			if (mClip == null)
				return;
			mPlaying = true;
			mElapsed = 0;
		}

		public void Stop()
		{
			mPlaying = false;
			mElapsed = 0;
		}

		void ITicking.Tick(float deltaTime)
		{
			if (!mPlaying)
				return;
			if (mClip == null)
			{
				mPlaying = false;
				return;
			}
			// Elapsed time ignores pitch, so a clip always ends after its length in seconds; in
			// Unity a pitch of 2 plays the clip in half that time.
			mElapsed += deltaTime;
			if (mElapsed >= mClip.length - 1e-5f)
			{
				if (mLoop)
					mElapsed = mClip.length > 0 ? mElapsed % mClip.length : 0;
				else
					mPlaying = false;
			}
		}
	}

	public class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	public class AnimationClip : Object
	{
		private readonly float mLength;
		private readonly bool mLoop;
		internal readonly List<AnimationEvent> mEvents = new List<AnimationEvent>();

		public AnimationClip(string name, float length, bool loop)
		{
			this.name = name;
			mLength = length;
			mLoop = loop;
		}

		public float length
		{
			get { return mLength; }
		}

		public bool loop
		{
			get { return mLoop; }
		}

		/// <summary>Events are kept in time order (those at the same time in the order added).</summary>
		public void AddEvent(AnimationEvent e)
		{
			int i = mEvents.Count;
			while (i > 0 && mEvents[i - 1].time > e.time)
				i--;
			mEvents.Insert(i, e);
		}
	}

	/// <summary>What Animation and Animator share: named clips, one playing at a time, its events sent by message.</summary>
	public abstract class ClipPlayer : Behaviour, ITicking
	{
		[Serializable]
		private class NamedClip
		{
			public string name;
			public AnimationClip clip;
		}

		private const float Epsilon = 1e-4f;

		[SerializeField] private List<NamedClip> mClips = new List<NamedClip>();
		private AnimationClip mCurrent;
		private float mTime;
		private bool mPlaying;
		private bool mPassStart;
		private int mPlayCount;

		public void AddClip(AnimationClip clip, string newName)
		{
			foreach (NamedClip named in mClips)
			{
				if (named.name == newName)
				{
					named.clip = clip;
					return;
				}
			}
			mClips.Add(new NamedClip { name = newName, clip = clip });
		}

		public bool Play(string name)
		{
			AnimationClip found = null;
			foreach (NamedClip named in mClips)
			{
				if (named.name == name)
					found = named.clip;
			}
			if (found == null)
				return false;
			mCurrent = found;
			mTime = 0;
			mPlaying = true;
			mPassStart = true;
			mPlayCount++;
			return true;
		}

		public bool isPlaying
		{
			get { return mPlaying; }
		}

		void ITicking.Tick(float deltaTime)
		{
			if (!mPlaying || mCurrent == null)
				return;
			int playCount = mPlayCount;
			AnimationClip clip = mCurrent;
			float length = clip.length;
			float remaining = deltaTime;
			while (true)
			{
				float end = mTime + remaining;
				bool passEnds = end >= length - Epsilon;
				if (passEnds)
					end = length;
				float from = mTime;
				bool includeFrom = mPassStart;
				mPassStart = false;
				mTime = end;
				if (!sendEvents(clip, from, includeFrom, end, playCount))
					return;
				if (!passEnds)
					return;
				if (!clip.loop)
				{
					mPlaying = false;
					return;
				}
				remaining = Math.Max(0, remaining - (length - from));
				mTime = 0;
				mPassStart = true;
				if (remaining <= Epsilon || length <= 0)
					return;
			}
		}

		/// <summary>Sends the events from (or at) 'from' up to 'to'; false when a message played another clip.</summary>
		private bool sendEvents(AnimationClip clip, float from, bool includeFrom, float to, int playCount)
		{
			foreach (AnimationEvent e in clip.mEvents.ToArray())
			{
				bool after = includeFrom ? e.time >= from - Epsilon : e.time > from + Epsilon;
				if (!after || e.time > to + Epsilon)
					continue;
				gameObject.SendMessage(e.functionName);
				if (mPlayCount != playCount)
					return false;
			}
			return true;
		}
	}

	/// <summary>The legacy animation component.</summary>
	public class Animation : ClipPlayer
	{
	}

	/// <summary>
	/// Unity's Animator plays states of its controller and has neither AddClip nor a Play that
	/// returns bool; here it keeps named clips the same way Animation does.
	/// </summary>
	public class Animator : ClipPlayer
	{
	}

	public class ParticleSystem : Component, ITicking
	{
		public float startLifetime = 1;
		public float duration = 1;
		public bool loop;
		public float emissionRate = 10;
		[SerializeField] private bool mEnableEmission = true;
		private readonly List<float> mAges = new List<float>();
		private bool mPlaying;
		private float mTime;
		private float mEmitFraction;

		public bool enableEmission
		{
			get { return mEnableEmission; }
			set { mEnableEmission = value; }
		}

		public int particleCount
		{
			get { return mAges.Count; }
		}

		public void Play()
		{
			mPlaying = true;
			mTime = 0;
			mEmitFraction = 0;
		}

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
				mAges.Add(0);
		}

		public void Clear()
		{
			mAges.Clear();
		}

		/// <summary>
		/// Only particle ages are tracked here; unlike Unity's particles, these have no position,
		/// speed or size.
		/// </summary>
		void ITicking.Tick(float deltaTime)
		{
			for (int i = mAges.Count - 1; i >= 0; i--)
			{
				mAges[i] += deltaTime;
				if (mAges[i] >= startLifetime - 1e-5f)
					mAges.RemoveAt(i);
			}
			if (!mPlaying)
				return;
			float span = loop ? deltaTime : Math.Max(0, Math.Min(deltaTime, duration - mTime));
			if (mEnableEmission)
			{
				mEmitFraction += emissionRate * span;
				int count = (int)Math.Floor(mEmitFraction + 1e-4f);
				if (count > 0)
				{
					Emit(count);
					mEmitFraction -= count;
				}
			}
			mTime += deltaTime;
			if (!loop && mTime >= duration - 1e-5f)
				mPlaying = false;
		}
	}

	public struct Bounds
	{
		private Vector3 mCenter;
		private Vector3 mExtents;

		public Bounds(Vector3 center, Vector3 size)
		{
			mCenter = center;
			mExtents = size * 0.5f;
		}

		public Vector3 size
		{
			get { return mExtents * 2; }
		}

		public Vector3 min
		{
			get { return mCenter - mExtents; }
		}

		public Vector3 max
		{
			get { return mCenter + mExtents; }
		}

		public void Encapsulate(Vector3 point)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			lo = new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z));
			hi = new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z));
			mCenter = (lo + hi) * 0.5f;
			mExtents = (hi - lo) * 0.5f;
		}
	}

	public class Renderer : Component
	{
		[SerializeField] private bool mEnabled = true;
		[SerializeField] private Material mMaterial;

		public bool enabled
		{
			get { return mEnabled; }
			set { mEnabled = value; }
		}

		public Material material
		{
			// This returns the shared material as it is, while Unity's getter makes the renderer
			// its own copy of the material on first use and returns that.
			get { return mMaterial; }
			set { mMaterial = value; }
		}

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public class MeshRenderer : Renderer
	{
		/// <summary>The world-space box around the mesh's vertices.</summary>
		public override Bounds bounds
		{
			// This boxes the transformed vertices themselves; Unity transforms the mesh's local
			// box instead, so for a rotated mesh Unity's box can be larger than this one.
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Mesh mesh = filter != null ? filter.sharedMesh : null;
				Vector3[] vertices = mesh != null ? mesh.mVertices : new Vector3[0];
				if (vertices.Length == 0)
					return new Bounds(transform.position, Vector3.zero);
				Bounds box = new Bounds(transform.TransformPoint(vertices[0]), Vector3.zero);
				for (int i = 1; i < vertices.Length; i++)
					box.Encapsulate(transform.TransformPoint(vertices[i]));
				return box;
			}
		}
	}

	public class MeshFilter : Component
	{
		[SerializeField] private Mesh mSharedMesh;
		private Mesh mOwnMesh;

		public Mesh sharedMesh
		{
			get { return mSharedMesh; }
			set { mSharedMesh = value; }
		}

		/// <summary>This object's own copy of the shared mesh, made on first use.</summary>
		public Mesh mesh
		{
			get
			{
				if (mOwnMesh == null || mOwnMesh != mSharedMesh)
				{
					Mesh copy = new Mesh();
					if (mSharedMesh != null)
					{
						copy.name = mSharedMesh.name + " Instance";
						copy.mVertices = (Vector3[])mSharedMesh.mVertices.Clone();
						copy.mUV = (Vector2[])mSharedMesh.mUV.Clone();
					}
					mOwnMesh = copy;
					mSharedMesh = copy;
				}
				return mOwnMesh;
			}
		}
	}

	public class Mesh : Object
	{
		internal Vector3[] mVertices = new Vector3[0];
		internal Vector2[] mUV = new Vector2[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])mVertices.Clone(); }
			set { mVertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])mUV.Clone(); }
			set
			{
				Vector2[] uv = value ?? new Vector2[0];
				if (uv.Length != mVertices.Length)
					throw new ArgumentException("Mesh.uv is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
				mUV = (Vector2[])uv.Clone();
			}
		}
	}

	public class Texture : Object
	{
		internal int mWidth;
		internal int mHeight;

		public int width
		{
			get { return mWidth; }
		}

		public int height
		{
			get { return mHeight; }
		}
	}

	public class Texture2D : Texture
	{
		private readonly Color[] mPixels;

		public Texture2D(int width, int height)
		{
			mWidth = width;
			mHeight = height;
			mPixels = new Color[Math.Max(0, width) * Math.Max(0, height)];
		}

		public void SetPixel(int x, int y, Color c)
		{
			if (x >= 0 && y >= 0 && x < mWidth && y < mHeight)
				mPixels[y * mWidth + x] = c;
		}

		public Color GetPixel(int x, int y)
		{
			if (mPixels.Length == 0)
				return new Color(0, 0, 0, 0);
			return mPixels[Mathf.Clamp(y, 0, mHeight - 1) * mWidth + Mathf.Clamp(x, 0, mWidth - 1)];
		}
	}

	public class Material : Object
	{
		private Texture mMainTexture;

		public Texture mainTexture
		{
			get { return mMainTexture; }
			set { mMainTexture = value; }
		}
	}

	public class TextMesh : Component
	{
		[SerializeField] private string mText = "";
		[SerializeField] private Color mColor = new Color(1, 1, 1, 1);

		public string text
		{
			get { return mText; }
			set { mText = value; }
		}

		public Color color
		{
			get { return mColor; }
			set { mColor = value; }
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> mValues = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			// Any name is stored and true is returned, whereas Unity returns false for a name that
			// is not an exposed parameter of the mixer.
			mValues[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			// This gives false only for a name never set here, while Unity answers by the mixer's
			// exposed parameters.
			return mValues.TryGetValue(name, out value);
		}
	}
}

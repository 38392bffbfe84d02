// Stands in for Unity's engine physics: rigidbodies moved by their velocity, and trigger messages
// from colliders whose boxes in the world overlap. Own code, written from what the game's scripts call.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force,
		Acceleration,
		Impulse,
		VelocityChange
	}

	public class Rigidbody : Component
	{
		[SerializeField] private bool mIsKinematic;
		[SerializeField] private bool mUseGravity = true;

		public Vector3 velocity;
		public Vector3 angularVelocity;

		public bool isKinematic
		{
			get { return mIsKinematic; }
			set { mIsKinematic = value; }
		}

		public bool useGravity
		{
			get { return mUseGravity; }
			set { mUseGravity = value; }
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (mode == ForceMode.VelocityChange || mode == ForceMode.Impulse)
				velocity += force;
			else
				velocity += force * Time.deltaTime;
		}
	}

	public abstract class Collider : Component
	{
		[SerializeField] private bool mEnabled = true;
		[SerializeField] private bool mIsTrigger;
		[SerializeField] private Vector3 mCenter = Vector3.zero;

		public bool enabled
		{
			get { return mEnabled; }
			set { mEnabled = value; }
		}

		public bool isTrigger
		{
			get { return mIsTrigger; }
			set { mIsTrigger = value; }
		}

		public Vector3 center
		{
			get { return mCenter; }
			set { mCenter = value; }
		}

		/// <summary>Half the size of the collider's box, in its own space.</summary>
		internal abstract Vector3 LocalExtents { get; }

		internal Rigidbody AttachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
					if (body != null)
						return body;
				}
				return null;
			}
		}

		/// <summary>The box in the world around the collider: min and max corners.</summary>
		internal void WorldBox(out Vector3 min, out Vector3 max)
		{
			Vector3 e = LocalExtents;
			min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			max = -min;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = mCenter + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
				Vector3 p = transform.TransformPoint(corner);
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] private Vector3 mSize = Vector3.one;

		public Vector3 size
		{
			get { return mSize; }
			set { mSize = value; }
		}

		internal override Vector3 LocalExtents
		{
			get { return mSize * 0.5f; }
		}
	}

	public class SphereCollider : Collider
	{
		[SerializeField] private float mRadius = 0.5f;

		public float radius
		{
			get { return mRadius; }
			set { mRadius = value; }
		}

		internal override Vector3 LocalExtents
		{
			get { return new Vector3(mRadius, mRadius, mRadius); }
		}
	}

	public class CapsuleCollider : Collider
	{
		[SerializeField] private float mRadius = 0.5f;
		[SerializeField] private float mHeight = 2;
		[SerializeField] private int mDirection = 1;

		public float radius
		{
			get { return mRadius; }
			set { mRadius = value; }
		}

		public float height
		{
			get { return mHeight; }
			set { mHeight = value; }
		}

		/// <summary>The axis of the capsule: 0 x, 1 y, 2 z.</summary>
		public int direction
		{
			get { return mDirection; }
			set { mDirection = value; }
		}

		internal override Vector3 LocalExtents
		{
			get
			{
				float half = Mathf.Max(mHeight * 0.5f, mRadius);
				return new Vector3(mDirection == 0 ? half : mRadius, mDirection == 1 ? half : mRadius, mDirection == 2 ? half : mRadius);
			}
		}
	}

	internal static class Physics
	{
		private static readonly Vector3 sGravity = new Vector3(0, -9.81f, 0);
		private static HashSet<(Collider, Collider)> sOverlaps = new HashSet<(Collider, Collider)>();

		internal static void Reset()
		{
			sOverlaps.Clear();
		}

		private static bool isLive(Collider c)
		{
			return !c.mDestroyed && c.enabled && c.gameObject.InScene && c.gameObject.activeInHierarchy;
		}

		internal static void Step(float deltaTime)
		{
			List<Collider> colliders = new List<Collider>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (Component c in go.mComponents)
				{
					if (c is Rigidbody body && !body.isKinematic)
					{
						if (body.useGravity)
							body.velocity += sGravity * deltaTime;
						body.transform.position += body.velocity * deltaTime;
					}
					else if (c is Collider collider && collider.enabled)
					{
						colliders.Add(collider);
					}
				}
			}

			int count = colliders.Count;
			Vector3[] mins = new Vector3[count];
			Vector3[] maxs = new Vector3[count];
			Rigidbody[] bodies = new Rigidbody[count];
			for (int i = 0; i < count; i++)
			{
				colliders[i].WorldBox(out mins[i], out maxs[i]);
				bodies[i] = colliders[i].AttachedRigidbody;
			}

			HashSet<(Collider, Collider)> overlaps = new HashSet<(Collider, Collider)>();
			List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
			for (int i = 0; i < count; i++)
			{
				for (int j = i + 1; j < count; j++)
				{
					Collider a = colliders[i];
					Collider b = colliders[j];
					if (!a.isTrigger && !b.isTrigger)
						continue;
					if ((bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j] || a.gameObject == b.gameObject)
						continue;
					if (mins[i].x > maxs[j].x || mins[j].x > maxs[i].x || mins[i].y > maxs[j].y || mins[j].y > maxs[i].y
						|| mins[i].z > maxs[j].z || mins[j].z > maxs[i].z)
						continue;
					overlaps.Add((a, b));
					if (!sOverlaps.Contains((a, b)))
						entered.Add((a, b));
				}
			}

			HashSet<(Collider, Collider)> previous = sOverlaps;
			sOverlaps = overlaps;
			foreach ((Collider a, Collider b) in entered)
				sendPair(a, b, "OnTriggerEnter");
			foreach ((Collider a, Collider b) in previous)
			{
				if (!overlaps.Contains((a, b)) && isLive(a) && isLive(b))
					sendPair(a, b, "OnTriggerExit");
			}
		}

		private static void sendPair(Collider a, Collider b, string message)
		{
			if (isLive(a) && isLive(b))
				Messages.SendToObject(a.gameObject, message, new object[] { b });
			if (isLive(a) && isLive(b))
				Messages.SendToObject(b.gameObject, message, new object[] { a });
		}
	}
}

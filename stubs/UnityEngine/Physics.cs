// Stands in for Unity's engine physics: rigidbodies moved by their velocity, and trigger messages
// from colliders whose oriented boxes in the world overlap. Own code, written from what the game's scripts call.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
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

		/// <summary>With ForceMode.VelocityChange, the only mode the game uses, the force is a change of velocity.</summary>
		public void AddForce(Vector3 force, ForceMode mode)
		{
			// The velocity changes at once and reads back straight away, while Unity applies the
			// change at the next physics step.
			velocity += force;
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

		/// <summary>The collider's box in the world: its centre, its three axes and its half sizes along them.</summary>
		internal Box WorldBox()
		{
			Quaternion rotation = transform.rotation;
			Vector3 scale = transform.lossyScale;
			Vector3 e = LocalExtents;
			Box box = new Box();
			box.center = transform.TransformPoint(mCenter);
			box.axes = new Vector3[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
			box.extents = new float[] { Mathf.Abs(scale.x) * e.x, Mathf.Abs(scale.y) * e.y, Mathf.Abs(scale.z) * e.z };
			return box;
		}
	}

	internal struct Box
	{
		public Vector3 center;
		public Vector3[] axes;
		public float[] extents;

		private float reach(Vector3 axis)
		{
			return extents[0] * Mathf.Abs(Vector3.Dot(axes[0], axis)) + extents[1] * Mathf.Abs(Vector3.Dot(axes[1], axis)) + extents[2] * Mathf.Abs(Vector3.Dot(axes[2], axis));
		}

		private static bool separates(Box a, Box b, Vector3 axis)
		{
			return axis.sqrMagnitude > 1e-8f && Mathf.Abs(Vector3.Dot(b.center - a.center, axis)) > a.reach(axis) + b.reach(axis);
		}

		/// <summary>Whether two oriented boxes overlap: no axis of either, nor a cross of two, separates them.</summary>
		public static bool Overlap(Box a, Box b)
		{
			for (int i = 0; i < 3; i++)
			{
				if (separates(a, b, a.axes[i]) || separates(a, b, b.axes[i]))
					return false;
				for (int j = 0; j < 3; j++)
				{
					if (separates(a, b, Vector3.Cross(a.axes[i], b.axes[j])))
						return false;
				}
			}
			return true;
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
			// A sphere counts as the cube around it, so objects near its corners overlap here but
			// not in Unity; each axis also takes its own scale, where Unity scales the radius by
			// the largest one.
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
						// Angular velocity is never applied to the rotation here, unlike in Unity.
						body.transform.position += body.velocity * deltaTime;
					}
					else if (c is Collider collider && collider.enabled)
					{
						colliders.Add(collider);
					}
				}
			}

			int count = colliders.Count;
			Box[] boxes = new Box[count];
			Rigidbody[] bodies = new Rigidbody[count];
			for (int i = 0; i < count; i++)
			{
				boxes[i] = colliders[i].WorldBox();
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
					// Pairs with no trigger are skipped, so solid colliders pass through each
					// other and get no OnCollision messages, unlike in Unity.
					if (!a.isTrigger && !b.isTrigger)
						continue;
					if ((bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j] || a.gameObject == b.gameObject)
						continue;
					if (!Box.Overlap(boxes[i], boxes[j]))
						continue;
					overlaps.Add((a, b));
					if (!sOverlaps.Contains((a, b)))
						entered.Add((a, b));
				}
			}

			HashSet<(Collider, Collider)> previous = sOverlaps;
			sOverlaps = overlaps;
			// No OnTriggerStay is sent for pairs that keep overlapping, while Unity sends it every
			// physics step.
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

// Part of the Unity stand-in (core): Physics.Raycast against BoxColliders with plain box maths
// (world box from the transform's position and lossyScale; rotation ignored).
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Collider : Component
	{
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float d;
			if (!bounds.IntersectRay(ray, out d) || d > maxDistance) return false;
			hitInfo = new RaycastHit(ray.GetPoint(d), d);
			return true;
		}
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				Vector3 sz = Vector3.Scale(s, size);
				return new Bounds(transform.position + Vector3.Scale(s, center), new Vector3(System.Math.Abs(sz.x), System.Math.Abs(sz.y), System.Math.Abs(sz.z)));
			}
		}
	}

	/// <summary>
	/// This struct carries only the hit point and distance. Unity's RaycastHit also reports the
	/// collider, the surface normal and more.
	/// </summary>
	public struct RaycastHit
	{
		Vector3 m_point;
		float m_distance;
		internal RaycastHit(Vector3 point, float distance) { m_point = point; m_distance = distance; }
		public Vector3 point { get { return m_point; } }
		public float distance { get { return m_distance; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool any = false;
			foreach (RaycastHit h in RaycastAll(ray, maxDistance, layerMask))
				if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
			return any;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> r = new List<RaycastHit>();
			// Only BoxColliders are tested here, while Unity's Physics.Raycast can hit colliders
			// of every kind.
			foreach (Object o in Object.FindObjectsOfType(typeof(BoxCollider)))
			{
				BoxCollider b = (BoxCollider)o;
				if ((layerMask & (1 << b.gameObject.layer)) == 0) continue;
				RaycastHit h;
				if (b.Raycast(ray, out h, maxDistance)) r.Add(h);
			}
			return r.ToArray();
		}
	}
}

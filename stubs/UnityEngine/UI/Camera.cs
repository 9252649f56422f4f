// Part of the Unity stand-in (rendering): Camera. Nothing is rendered; the projection is a plain pinhole
// camera at its transform's position and rotation, looking along its forward (+z when unrotated), over
// the pixel rectangle `rect` of the screen, so that rays from touches reach colliders.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TransparencySortMode { Orthographic = 2 }

	public sealed class Camera : Behaviour
	{
		const float k_NearClipPlane = 0.3f;
		float m_FieldOfView = 60f;
		Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = Mathf.Clamp(value, 0.00001f, 179f); } }
		public TransparencySortMode transparencySortMode { get; set; }

		/// <summary>Normalized viewport rectangle on the screen.</summary>
		public Rect rect
		{
			get { return m_Rect; }
			set
			{
				float x = Mathf.Clamp01(value.x), y = Mathf.Clamp01(value.y);
				m_Rect = new Rect(x, y, Mathf.Clamp(value.width, 0f, 1f - x), Mathf.Clamp(value.height, 0f, 1f - y));
			}
		}

		public Rect pixelRect
		{
			get { return new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height); }
		}
		public float aspect
		{
			get { Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; }
		}

		static Camera s_Main;
		static int s_MainFrame = -1;

		/// <summary>The enabled camera on an active object tagged "MainCamera", else the first enabled one
		/// (a tagged camera found is kept for the rest of the frame, as the game asks many times a frame).</summary>
		public static Camera main
		{
			get
			{
				if (s_MainFrame == Time.frameCount && s_Main != null && s_Main.isActiveAndEnabled && s_Main.CompareTag("MainCamera"))
					return s_Main;
				Camera first = null;
				foreach (Camera c in allCameras)
				{
					if (c.CompareTag("MainCamera")) { s_Main = c; s_MainFrame = Time.frameCount; return c; }
					if (first == null) first = c;
				}
				return first;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> r = new List<Camera>();
				foreach (GameObject go in GameObject.LiveInHierarchyOrder())
					if (go.activeInHierarchy)
						foreach (Camera c in go.GetComponents<Camera>()) if (c.enabled) r.Add(c);
				return r.ToArray();
			}
		}

		float HalfHeightAt(float distance)
		{
			return distance * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			float sx = position.x * 2f - 1f, sy = position.y * 2f - 1f;
			float h = HalfHeightAt(1f);
			Vector3 dir = new Vector3(sx * h * aspect, sy * h, 1f);
			Vector3 local = dir * k_NearClipPlane;
			Quaternion rot = transform.rotation;
			return new Ray(transform.position + rot * local, rot * dir);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		/// <summary>x, y in the viewport (0..1), z = distance in front of the camera along its view axis.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeightAt(local.z);
			if (h == 0f) h = 1e-6f;
			return new Vector3((local.x / (h * aspect) + 1f) * 0.5f, (local.y / h + 1f) * 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}
	}
}

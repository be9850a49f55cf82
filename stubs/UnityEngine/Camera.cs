// Stand-in for UnityEngine.Camera (Unity 4): nothing is drawn, but its screen/viewport/world conversions are the
// real perspective (or orthographic) projection from its transform. The camera looks down its forward (+Z);
// screen and viewport origin is bottom-left; the z of a screen/viewport point is the distance along forward.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0.02f);
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;
		float fixedAspect;
		bool aspectSet;

		// The first enabled camera whose GameObject is tagged "MainCamera".
		public static Camera main
		{
			get
			{
				GameObject go = GameObject.FindWithTag("MainCamera");
				if (go != null)
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				foreach (Camera c in allCameras)
					if (c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		// The enabled cameras on active GameObjects, by depth.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> found = new List<Camera>();
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy) found.Add(c);
				}
				return StableByDepth(found);
			}
		}

		static Camera[] StableByDepth(List<Camera> cams)
		{
			List<Camera> result = new List<Camera>(cams);
			for (int i = 1; i < result.Count; i++)
			{
				Camera c = result[i];
				int j = i - 1;
				while (j >= 0 && result[j].depth > c.depth) { result[j + 1] = result[j]; j--; }
				result[j + 1] = c;
			}
			return result.ToArray();
		}

		// The pixel rectangle on the screen (or on the target texture) that the normalised rect covers.
		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
			set
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		// Width over height of the pixel rect unless set.
		public float aspect
		{
			get
			{
				if (aspectSet) return fixedAspect;
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
			set { fixedAspect = value; aspectSet = true; }
		}

		Vector3 ToCameraSpace(Vector3 world)
		{
			return Quaternion.Inverse(transform.rotation) * (world - transform.position);
		}

		Vector3 FromCameraSpace(Vector3 local)
		{
			return transform.position + transform.rotation * local;
		}

		internal Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = ToCameraSpace(position);
			float halfH, halfW;
			if (orthographic)
			{
				halfH = orthographicSize;
				halfW = halfH * aspect;
			}
			else
			{
				float z = l.z == 0f ? 1e-7f : l.z;
				halfH = z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				halfW = halfH * aspect;
			}
			return new Vector3(0.5f + 0.5f * l.x / halfW, 0.5f + 0.5f * l.y / halfH, l.z);
		}

		internal Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfH = orthographic ? orthographicSize : position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfW = halfH * aspect;
			Vector3 l = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
			return FromCameraSpace(l);
		}

		internal Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		internal Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		// A ray from the near plane through the point (perspective: away from the camera; orthographic: along forward).
		internal Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.forward : (origin - transform.position).normalized;
			return new Ray(origin, direction);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}

		// Nothing is drawn; a target texture is cleared to the background colour.
		public void Render()
		{
			if (targetTexture != null) targetTexture.Clear(backgroundColor);
		}
	}
}

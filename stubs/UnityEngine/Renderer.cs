// Stand-in for UnityEngine.Renderer (Unity 4): data only, nothing is drawn. It holds enabled and its materials;
// .material/.materials make the renderer's own copies of its shared materials the first time they are read.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		internal Material[] materialSlots = new Material[0];
		internal MaterialPropertyBlock propertyBlock;

		public Material sharedMaterial
		{
			get { return materialSlots.Length > 0 ? materialSlots[0] : null; }
			set
			{
				if (materialSlots.Length == 0) materialSlots = new Material[1];
				materialSlots[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])materialSlots.Clone(); }
			set { materialSlots = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// This renderer's own copy of the first material (made on first use).
		public Material material
		{
			get
			{
				if (materialSlots.Length == 0) materialSlots = new Material[1];
				MakeOwnCopy(0);
				return materialSlots[0];
			}
			set
			{
				sharedMaterial = value;
				if (value != null) value.instanceOwner = this;
			}
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < materialSlots.Length; i++) MakeOwnCopy(i);
				return (Material[])materialSlots.Clone();
			}
			set
			{
				sharedMaterials = value;
				foreach (Material m in materialSlots)
					if (m != null) m.instanceOwner = this;
			}
		}

		void MakeOwnCopy(int i)
		{
			Material shared = materialSlots[i];
			if (shared != null && shared.instanceOwner == this) return;
			Material copy = shared != null ? new Material(shared) : new Material((Shader)null);
			copy.name = (shared != null ? shared.name : "Default-Diffuse") + " (Instance)";
			copy.instanceOwner = this;
			materialSlots[i] = copy;
		}

		// Visible when enabled, on an active object, and its position is inside the view of an enabled camera.
		public bool isVisible
		{
			get
			{
				if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
				Vector3 p = transform.position;
				foreach (Camera cam in Camera.allCameras)
				{
					Vector3 v = cam.WorldToViewportPoint(p);
					if (v.z >= cam.nearClipPlane && v.z <= cam.farClipPlane && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f)
						return true;
				}
				return false;
			}
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties) { propertyBlock = properties; }
	}
}

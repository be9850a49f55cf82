// Stand-in for UnityEngine.Material (Unity 4): a shader and the named values given to it (colours, floats,
// textures, texture offsets/scales), kept in tables; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		internal Shader shader;
		internal Renderer instanceOwner;	// the renderer this is the own copy of, if any
		internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
		internal Dictionary<string, float> floats = new Dictionary<string, float>();
		internal Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		internal Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
			colors["_Color"] = Color.white;
		}

		internal Material(Material source)
		{
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		internal void CopyPropertiesFromMaterial(Material source)
		{
			shader = source.shader;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset("_MainTex"); }
			set { SetTextureOffset("_MainTex", value); }
		}

		// Nothing is drawn; a pass exists when there is a shader.
		public bool SetPass(int pass) { return shader != null && pass == 0; }

		/// <summary>
		/// A name is known here only once a setter or the constructor has stored it, and offsets
		/// are not checked, while Unity asks the material's shader.
		/// </summary>
		public bool HasProperty(string propertyName)
		{
			return colors.ContainsKey(propertyName) || floats.ContainsKey(propertyName) || textures.ContainsKey(propertyName);
		}

		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }

		public Color GetColor(string propertyName)
		{
			Color c;
			return colors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f);
		}

		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }

		public float GetFloat(string propertyName)
		{
			float f;
			return floats.TryGetValue(propertyName, out f) ? f : 0f;
		}

		public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }

		internal Texture GetTexture(string propertyName)
		{
			Texture t;
			return textures.TryGetValue(propertyName, out t) ? t : null;
		}

		internal void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }

		internal Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 v;
			return offsets.TryGetValue(propertyName, out v) ? v : new Vector2(0f, 0f);
		}
	}
}

// Plain stand-in for Unity's engine: renderers (Renderer, SpriteRenderer, MeshRenderer, SkinnedMeshRenderer) as
// holders of what the code sets. Nothing is drawn; `localBounds` (set by the host) gives `bounds` its size.
namespace UnityEngine
{
	public partial class Renderer : Component
	{
		bool m_enabled = true;
		Material m_material;
		[System.NonSerialized] bool m_ownMaterial;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

		public int sortingLayerID { get; set; }
		public int sortingOrder { get; set; }

		// Box of the drawn thing around the object's origin, in its own space (the host sets it).
		public Bounds localBounds { get; set; }

		// The world box: localBounds moved and scaled by the transform (rotation left out).
		public Bounds bounds
		{
			get
			{
				Bounds lb = localBounds;
				Vector3 s = transform.lossyScale;
				Vector3 size = lb.size;
				return new Bounds(transform.position + Vector3.Scale(lb.center, s),
					new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)));
			}
		}

		// This renderer's own material: at the first read it copies the one it had (a clone's renderer gets its
		// own copy too), as Unity does.
		public Material material
		{
			get
			{
				if (!m_ownMaterial)
				{
					m_material = m_material != null ? m_material.Copy() : new Material();
					m_ownMaterial = true;
				}
				return m_material;
			}
		}
	}

	public partial class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public partial class MeshRenderer : Renderer
	{
	}

	public partial class SkinnedMeshRenderer : Renderer
	{
	}

	public partial class Material : Object
	{
		System.Collections.Generic.Dictionary<string, float> m_floats = new System.Collections.Generic.Dictionary<string, float>();

		public Texture mainTexture { get; set; }

		public void SetFloat(string name, float value) { m_floats[name] = value; }

		internal Material Copy()
		{
			Material m = new Material();
			m.name = name;
			m.mainTexture = mainTexture;
			m.m_floats = new System.Collections.Generic.Dictionary<string, float>(m_floats);
			return m;
		}
	}

	public partial class Texture : Object
	{
	}

	public partial class Sprite : Object
	{
	}
}

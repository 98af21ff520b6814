using UnityEngine;

namespace Clock
{
	/// <summary>
	/// One drawn part of a character: its texture and colour go to the part's Renderer through a
	/// property block, on ApplyChanges and again every frame.
	/// </summary>
	[AddComponentMenu("Scripts/Object/Character Part Renderer")]
	public class CharacterPartRenderer : MonoBehaviour
	{
		public Texture sprite;
		public Color color = Color.white;

		/// <summary>
		/// Runs after every Update, so a sprite assigned without ApplyChanges shows the same frame.
		/// </summary>
		void LateUpdate()
		{
			ApplyChanges();
		}

		public void ApplyChanges()
		{
			Renderer renderer = GetComponent<Renderer>();
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			renderer.GetPropertyBlock(block);
			// Without a texture the material's own stays.
			if (sprite != null)
			{
				block.SetTexture("_MainTex", sprite);
			}
			block.SetColor("_Color", color);
			renderer.SetPropertyBlock(block);
		}
	}
}

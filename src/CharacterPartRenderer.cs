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
			// Without a texture the material's own shows. A block can't drop one value, so a part
			// texture left from before goes with the rest of the block.
			if (sprite != null)
			{
				block.SetTexture("_MainTex", sprite);
			}
			else if (block.GetTexture("_MainTex") != null)
			{
				block.Clear();
			}
			block.SetColor("_Color", color);
			renderer.SetPropertyBlock(block);
		}
	}
}

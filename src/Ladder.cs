/*
 * Builds a thin trigger child tagged ClimbTopArea along the top edge of the ladder's
 * BoxCollider2D, 0.3 units tall and as wide as the ladder, and enables it each frame only while
 * canReachTop is set.
 */
using UnityEngine;

namespace Clock
{
	[AddComponentMenu("Scripts/Object/Ladder")]
	[RequireComponent(typeof(BoxCollider2D))]
	public class Ladder : MonoBehaviour 
	{
		public enum LadderDirection
		{
			Both,
			Left,
			Right,
		}
		
		
		public LadderDirection ladderDirection;

		private BoxCollider2D topArea;

		public bool canReachTop = true;

		void Start () 
		{
			this.CreateTopArea();
		}

		void Update()
		{
			this.topArea.enabled = this.canReachTop;
		}

		void CreateTopArea()
		{
			BoxCollider2D ladderCollider = GetComponent<BoxCollider2D>();
			
			GameObject topObject = new GameObject("Top Area");
			topObject.hideFlags = HideFlags.DontSave;
			topObject.transform.parent = transform;
			// The top edge is the collider offset plus half its height, scaled by the world y
			// scale: an offset of 0, a height of 4 and a scale of 2 put it 4 units above the
			// ladder's pivot.
			topObject.transform.position = transform.position + ((Vector3)ladderCollider.offset + Vector3.up * ladderCollider.size.y / 2) * this.transform.lossyScale.y;
			topObject.transform.localScale = Vector3.one;
			topObject.layer = gameObject.layer;
			topObject.tag = "ClimbTopArea";
			
			this.topArea = topObject.AddComponent<BoxCollider2D>();
			Vector2 topAreaSize = ladderCollider.size;
			topAreaSize.y = 0.3f;
			this.topArea.size = topAreaSize;
			this.topArea.isTrigger = true;

			this.topArea.enabled = this.canReachTop;
		}
	}
}

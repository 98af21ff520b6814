/*
 * In edit mode, gives the object a trigger BoxCollider2D when it has no 2D collider and keeps its
 * tag set to DeactivateArea; when it is selected in the editor, a white line is drawn to target.
 */
using UnityEngine;

namespace Clock
{	
	[ExecuteInEditMode]
	[AddComponentMenu("Scripts/Object/DeactivateArea")]
	public class DeactivateArea : MonoBehaviour 
	{
		public GameObject target;

		void Start () 
		{
			if (Helper.isInEditMode && GetComponent<Collider2D>() == null)
			{
				BoxCollider2D tempCollider = gameObject.AddComponent<BoxCollider2D>();
				tempCollider.isTrigger = true;
			}
		}

		void Update()
		{
			if (Helper.isInEditMode)
			{
				tag = "DeactivateArea";
			}
		}
		
		void OnDrawGizmosSelected()
		{
			if (target != null)
			{
				Gizmos.color = Color.white;
				Gizmos.DrawLine(transform.position, target.transform.position);
			}
		}
	}
}

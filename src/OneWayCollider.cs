/*
 * Holds a sideAngle setting and, at start, warns when every Collider2D on the object is a trigger.
 */
using UnityEngine;

namespace Clock
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Collider2D))]
	public class OneWayCollider : MonoBehaviour 
	{
		public float sideAngle = 5.0f;

		void Start () 
		{
			foreach(var component in GetComponents<Collider2D>())
			{
				if (!component.isTrigger)
				{
					return;
				}
			}
			
			Debug.LogWarning("OneWayCollider need at least one collider attached");
		}
	}
}

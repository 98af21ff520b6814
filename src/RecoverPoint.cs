/*
 * Each frame, sets this object's z to match the first RecoverCenter found, leaving x and y alone;
 * it does nothing when there is none.
 */
using UnityEngine;

namespace Clock
{	
	[AddComponentMenu("")]
	public class RecoverPoint : MonoBehaviour 
	{
		private RecoverCenter center;

		private void Enter()
		{

		}

		void Update()
		{
			RecoverCenter center = FindObjectOfType<RecoverCenter>();
			
			if (center == null)
				return;
			
			Vector3 pos = this.transform.position;
			pos.z = center.transform.position.z;
			this.transform.position = pos;
		}
	}
}

/*
 * Base component whose Save and Load do nothing unless a subclass overrides them.
 */
using UnityEngine;

namespace Clock
{	
	public abstract class Savable : MonoBehaviour 
	{
		public virtual void Save()
		{
			
		}
		
		public virtual void Load()
		{
			
		}
	}
}

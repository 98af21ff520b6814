/*
 * Saves and restores this object's state through GameInfo.currentData; with isKeepActivation set,
 * the active state it had before loading is put back afterwards.
 */
using UnityEngine;

namespace Clock
{
	[AddComponentMenu("Scripts/Object/Key Object")]
	public class KeyObject : Savable 
	{
		public bool isKeepActivation;

		public override void Save()
		{
			GameInfo.currentData.SetGameObjectValue(gameObject);
		}
		
		public override void Load()
		{
			var isActivity = gameObject.activeSelf;
			
			GameInfo.currentData.GetGameObjectValue(gameObject);

			if (isKeepActivation)
				gameObject.SetActive(isActivity);
		}
	}
}

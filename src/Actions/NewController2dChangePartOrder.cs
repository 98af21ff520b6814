/*
 * Applies a fixed sorting order to each listed character part's Renderer once and then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Character 2d")]
	public class NewController2dChangePartOrder: FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		/// <summary>
		/// The compound array pairs part[i] with order[i], so both arrays are indexed together and
		/// must be the same length.
		/// </summary>
		[CompoundArray("Swap List", "Part", "Order")]
		public CharacterPartRenderer[] part;
		public int[] order;
		
		CharacterRenderer characterRenderer;

		public override void Reset()
		{
			gameObject = null;
			part = new CharacterPartRenderer[0];
			order = new int[0];
		}

		public override void OnEnter()
		{
			for (int i = 0; i < part.Length; i++)
			{
				Renderer renderer = part[i].GetComponent<Renderer>();
				renderer.sortingOrder = order[i];
			}
			
			Finish();
		}
	}
}

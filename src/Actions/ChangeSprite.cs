/*
 * One-shot action that replaces the sprite on the target's SpriteRenderer and finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	[Tooltip("Change the sprite image of an object")]
	public class ChangeSprite : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject which you want to change the sprite.")]
		[CheckForComponent(typeof(SpriteRenderer))]
		public FsmOwnerDefault gameObject;
		[RequiredField]
		[Tooltip("The Sprite you want to change.")]
		public Sprite sprite;

		public override void Reset()
		{
			gameObject = null;
			sprite = null;
		}
		
		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			// The target must carry a SpriteRenderer; a null sprite field leaves the renderer with
			// no sprite, so it shows nothing.
			go.GetComponent<SpriteRenderer>().sprite = sprite;
			Finish();
		}
	}
}

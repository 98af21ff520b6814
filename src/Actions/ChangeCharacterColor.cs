/*
 * Tints a character by writing one color to every CharacterPartRenderer and every SpriteRenderer
 * under the target object. The pass runs on entering the state, and again each frame when
 * isEveryFrame is set, so an animated color variable stays applied.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	public class ChangeCharacterColor : FsmStateAction
	{
		[CheckForComponent(typeof(CharacterRenderer))]
		[RequiredField]
		public FsmOwnerDefault gameObject;
		[RequiredField]
		public FsmColor color;
		public bool isEveryFrame;

		public override void Reset()
		{
		}

		public override void OnEnter()
		{
			DoChangeCharacterColor();

			if (!isEveryFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate ()
		{
			DoChangeCharacterColor();
		}

		void DoChangeCharacterColor()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			// GetComponentsInChildren also returns components on the target itself and skips
			// inactive children.
			CharacterPartRenderer[] rendererList = go.GetComponentsInChildren<CharacterPartRenderer>();

			for (int i = 0; i < rendererList.Length; i++)
			{
				rendererList[i].color = color.Value;
			}
			// change sprite renderer
			SpriteRenderer[] spriteRendererList = go.GetComponentsInChildren<SpriteRenderer>();
			for (int i = 0; i < spriteRendererList.Length; ++i)
			{
				spriteRendererList[i].color = color.Value;
			}
		}
	}
}

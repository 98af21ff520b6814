/*
 * Swaps the head texture of a CharacterRenderer for a given face, once or every frame, and can
 * restore the earlier face when the state exits. The head is the part at headIndex in partList,
 * and each write is followed by that part's ApplyChanges.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock
{
	[ActionCategory("Clock")]
	[Tooltip("Change face for CharacterRenderer.")]
	public class ChangeFaceSprite : FsmStateAction
	{
		[CheckForComponent(typeof(CharacterRenderer))]
		[RequiredField]
		public FsmOwnerDefault gameObject;
		[RequiredField]
		public FsmTexture faceSprite;
		public bool isEveryFrame;
		[Tooltip("Require isEveryFrame to be true")]
		public bool resetOnExit;



		private Texture oldFace;
		private GameObject target;
		private CharacterRenderer characterRenderer;

		public override void Reset()
		{
			gameObject = null;
			faceSprite = null;
			isEveryFrame = false;
			resetOnExit = false;
		}

		public override void OnEnter()
		{
			target = Fsm.GetOwnerDefaultTarget(gameObject);
			characterRenderer = target.GetComponent<CharacterRenderer>();

			// A headIndex of -1 means there is no head part, so the action warns and ends without
			// touching any part.
			if (characterRenderer.headIndex == -1)
			{
				Debug.LogWarning("Cannot find head part");
				Finish();
				return;
			}
			// The old face is saved only under the same two flags that OnExit checks before
			// restoring it.
			if (resetOnExit && isEveryFrame)
			{
				oldFace = characterRenderer.partList[characterRenderer.headIndex].sprite;
			}
			DoChangeFaceSprite();

			if (!isEveryFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoChangeFaceSprite();
		}

		public override void OnExit()
		{
			if (resetOnExit && isEveryFrame && oldFace != null)
			{
				characterRenderer.partList[characterRenderer.headIndex].sprite = oldFace;
				characterRenderer.partList[characterRenderer.headIndex].ApplyChanges();
			}
		}


		void DoChangeFaceSprite()
		{
			// In every-frame mode this rewrite repeats each frame, so a face changed elsewhere is
			// overridden while the state is active.
			characterRenderer.partList[characterRenderer.headIndex].sprite = faceSprite.Value;
			characterRenderer.partList[characterRenderer.headIndex].ApplyChanges();
		}
	}
}

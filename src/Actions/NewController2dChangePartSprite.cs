/*
 * Swaps the sprite textures of listed character parts, calling ApplyChanges after each swap. Parts
 * paired with a null sprite are left alone. With resetOnExit set, the textures are captured on
 * entry before any change, and OnExit puts them back.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Character 2d")]
	public class NewController2dChangePartSprite: FsmStateAction
	{
		
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[CompoundArray("Part List", "Part", "Sprite")]
		public CharacterPartRenderer[] part;

		public Texture[] sprite;
		
		[ActionSection("Optional")]
		public bool isEveryFrame;
		public bool resetOnExit;

		[Tooltip("Use for talk face")]
		public bool isBlinkReset;

		/// <summary>
		/// Pre-change textures captured per part index, filled only when resetOnExit is set.
		/// </summary>
		Texture[] oldSprite;
		
		public override void Reset()
		{
			part = new CharacterPartRenderer[0];
			sprite = new Texture[0];
			isEveryFrame = false;
			resetOnExit = false;
		}
		
		public override void OnEnter()
		{
			if (resetOnExit)
			{
				// The capture must happen before DoChangePartSprite runs, or the restore would put
				// back the new textures.
				oldSprite = new Texture[part.Length];
				for (int i = 0; i < part.Length; i++)
				{
					oldSprite[i] = part[i].sprite;
				}
			}

			DoChangePartSprite();

			if (!isEveryFrame) {
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			DoChangePartSprite();
		}
		
		public override void OnExit()
		{
			if (resetOnExit)
			{
				for (int i = 0; i < part.Length; i++)
				{
					CharacterPartRenderer thisPart = part[i];
					if (sprite != null)
					{
						thisPart.sprite = oldSprite[i];
						thisPart.ApplyChanges ();
					}
				}
			}
		}

		private void DoChangePartSprite()
		{
			for (int i = 0; i < part.Length; i++)
			{
				CharacterPartRenderer thisPart = part[i];

				
				if (sprite != null)
				{
					// A null entry leaves that part's current sprite untouched.
					if (sprite[i] != null)
					{
						thisPart.sprite = sprite[i];
						thisPart.ApplyChanges();
					}
				}
			}
		}
	}

}

namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

	[ActionCategory("Character 2d")]
	[Tooltip("set ignore collision for CharacterController2D")]
	public class Controller2dIgnoreCollisionLayer : FsmStateAction
	{
		[Tooltip("The GameObject to move.")]
		[CheckForComponent(typeof(CharacterController2D))]
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		[Tooltip("The layer names.")]
		public FsmString[] layerNames;

		[Tooltip("If it will ignore collision")]
		public bool ignoreCollision;
		
		public bool isEveryFrame;

		public override void Reset()
		{
			gameObject = null;
			layerNames = null;
			ignoreCollision = true;
			isEveryFrame = false;
		}
		
		public override void OnEnter()
		{
			DoController2dIgnoreCollisionLayer();
			
			if (!isEveryFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate() 
		{
			DoController2dIgnoreCollisionLayer();
		}
		
		/// <summary>
		/// Edits the existing mask in place, so the result depends on what earlier actions left in
		/// it.
		/// </summary>
		void DoController2dIgnoreCollisionLayer() 
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);

			if (go == null)
				return;

			var controller2d = go.GetComponent<CharacterController2D>();

			foreach (var name in layerNames)
			{
				// Each name becomes one bit; clearing it removes that layer, setting it adds it,
				// and the other bits are kept. Repeating a name changes nothing further. A name
				// that is no layer is reported and skipped, as shifting by its -1 would take bit 31.
				int layer = LayerMask.NameToLayer(name.Value);
				if (layer < 0)
				{
					Debug.LogError(Owner.name + ": no layer named \"" + name.Value + "\"");
					continue;
				}
				int mask = 1 << layer;
				if (ignoreCollision)
				{
					controller2d.layerMask &= ~mask;
				}
				else 
				{
					controller2d.layerMask |= mask;
				}
			}
		}
	}
}

/*
 * Tracks a recovered region around this object as a pair of world x bounds that Update only ever
 * widens as the object moves. The bounds are persisted per scene through GameInfo.currentData and
 * fed each frame to each CameraEffect found in the scene, and to SceneObject renderers on layers
 * seen by Separated cameras. Horizontal mode treats the region as the band between the bounds,
 * while Circle mode treats it as a circle around this object reaching the farther bound. Both
 * modes add a soft edge of smoothDistance world units, and GetRecoverValue reports the same 0-to-1
 * coverage for any world position.
 */
using UnityEngine;

namespace Clock
{
	[AddComponentMenu("Scripts/Object/Recover Center")]
	public class RecoverCenter : Savable 
	{		
		public enum Type
		{
			Horizontal,
			Circle,
		}
		
		public Type type;
		/// <summary>
		/// Set in Awake from saved data, or from distance on either side of the start position,
		/// then widened by Update and saved per scene.
		/// </summary>
		[HideInInspector]
		public float leftX;
		[HideInInspector]
		public float rightX;

		public float distance = 1.5f;
		public float smoothDistance = 1.0f;

		/// <summary>
		/// The world point at leftX with this object's y and z, used for screen projection and
		/// gizmos.
		/// </summary>
		public Vector3 left
		{
			get
			{
				Vector3 result = this.transform.position;
				result.x = this.leftX;

				return result;
			}
		}

		public Vector3 right
		{
			get
			{
				Vector3 result = this.transform.position;
				result.x = this.rightX;
				
				return result;
			}
		}

		public override void Save()
		{
			// The keys are the loaded scene name plus :LeftX or :RightX, so each scene keeps its
			// own pair.
			if (this.gameObject.activeSelf)
			{
				GameInfo.currentData.SetExtraData(Application.loadedLevelName + ":LeftX", this.leftX.ToString());
				
				GameInfo.currentData.SetExtraData(Application.loadedLevelName + ":RightX", this.rightX.ToString());
			}
		}
		
		// 讀取記錄檔(這時候會讀取到上次的記錄檔)
		public override void Load()
		{
			// 讀取場景時要Disable時再忽略讀取
			if (this.gameObject.activeSelf)
			{
				string leftXString = GameInfo.currentData.GetExtraData(Application.loadedLevelName + ":LeftX");

				string rightXString = GameInfo.currentData.GetExtraData(Application.loadedLevelName + ":RightX");

				// Both values must be present; a half-saved pair leaves the current bounds
				// unchanged.
				if (!string.IsNullOrEmpty(leftXString) && !string.IsNullOrEmpty(rightXString))
				{
					this.leftX = float.Parse(leftXString);
					this.rightX = float.Parse(rightXString);
				}
			}
		}
		
		/// <summary>
		/// Gives the bounds a value even when nothing was saved: a position x of 5 and a distance
		/// of 1.5 give bounds of 3.5 and 6.5.
		/// </summary>
		void Awake()
		{
			string leftXString = GameInfo.currentData.GetExtraData(Application.loadedLevelName + ":LeftX");
			string rightXString = GameInfo.currentData.GetExtraData(Application.loadedLevelName + ":RightX");

			if (string.IsNullOrEmpty(leftXString) || string.IsNullOrEmpty(rightXString))
			{
				this.leftX = (this.transform.position + Vector3.left * this.distance).x;
				this.rightX = (this.transform.position + Vector3.right * this.distance).x;
			}
			else
			{
				this.leftX = float.Parse(leftXString);
				this.rightX = float.Parse(rightXString);
			}
		}

		void Update()
		{
			if (Camera.main == null)
				return;

			// Keeps at least distance between this object and each bound by pushing the bound
			// outward, never inward. At x 0 with leftX -1.5, moving to x -1 leaves only 0.5 of
			// room, so leftX becomes -2.5.
			if (this.transform.position.x - this.leftX < this.distance)
				this.leftX = (this.transform.position + Vector3.left * this.distance).x;

			if (this.rightX - this.transform.position.x < this.distance)
				this.rightX = (this.transform.position + Vector3.right * this.distance).x;
				
			// CameraEffect 的 GrayscaleColorType 設為 Separated 時,  會產生 mask
			int mask = 0;

			float recoverScreenPercent = 0;

			var objects = GameObject.FindObjectsOfType<SceneObject>();

			switch (this.type)
			{
				case (Type.Horizontal):
					float left = Camera.main.WorldToViewportPoint(this.left).x;
					float right = Camera.main.WorldToViewportPoint(this.right).x;

					float leftWithOffset = Camera.main.WorldToViewportPoint(this.left + Vector3.left * this.smoothDistance).x;

					// The width of the soft edge in viewport units, measured as how far
					// smoothDistance spans on screen at the left bound.
					recoverScreenPercent = left - leftWithOffset;

					foreach (var cameraEffect in GameObject.FindObjectsOfType<CameraEffect>())
					{
						cameraEffect.grayscaleType = CameraEffect.GrayscaleType.Horizontal;
						cameraEffect.grayscaleLeft = left;
						cameraEffect.grayscaleRight = right;
						cameraEffect.grayscaleSmooth = recoverScreenPercent;

						if (cameraEffect.grayscaleColorType == CameraEffect.GrayscaleColorType.Separated)
							mask |= cameraEffect.GetComponent<Camera>().cullingMask;
					}

					foreach (var sceneObject in objects)
					{
						// Only objects whose layer is in the combined culling mask are regrayed;
						// with no Separated camera the mask is zero and no object is touched.
						if ((1 << sceneObject.gameObject.layer & mask) != 0)
						{
							Renderer renderer = sceneObject.GetComponent<Renderer>();

							// A scene object without a renderer has nothing to gray.
							if (renderer == null)
								continue;

							Vector3 currentLeft = renderer.bounds.center + Vector3.left * renderer.bounds.extents.x;
							Vector3 currentRight = renderer.bounds.center + Vector3.right * renderer.bounds.extents.x;

							float spriteLeft = Camera.main.WorldToViewportPoint(currentLeft).x;
							float spriteRight = Camera.main.WorldToViewportPoint(currentRight).x;

							float spriteWidth = spriteRight - spriteLeft;

							sceneObject.useHorizontalGrayscale = true;
							sceneObject.useCircleGrayscale = false;

							// Converts viewport bounds into the sprite's own 0-to-1 width: a left
							// bound at 0.3 with the sprite spanning 0.2 to 0.6 gives 0.25.
							sceneObject.grayscaleLeft = (left - spriteLeft)/spriteWidth;
							sceneObject.grayscaleRight = (right - spriteLeft)/spriteWidth;
							sceneObject.grayscaleSmooth = recoverScreenPercent/spriteWidth;

							// 重新更新材質
							sceneObject.SendMessage("UpdateTexture", false);
						}
					}
					break;
				case (Type.Circle):
					float polarity = 1;

					Vector3 leftOrRight = this.left;

					// 挑選一端
					if (Vector2.Distance(this.transform.position, this.left) < Vector2.Distance(this.transform.position, this.right))
					{
						// The farther end sets the radius, and polarity makes the soft edge extend
						// outward from it: leftward from the left bound and rightward from the
						// right bound.
						leftOrRight = this.right;
						polarity = -1;
					}

					Vector2 center = Camera.main.WorldToViewportPoint(this.transform.position);
					Vector2 current = Camera.main.WorldToViewportPoint(leftOrRight);
					float radius = Vector2.Distance(current, center);
					Vector2 currentWithOffset = Camera.main.WorldToViewportPoint(leftOrRight + polarity * Vector3.left * this.smoothDistance);

					recoverScreenPercent = Vector2.Distance(currentWithOffset, current);

					foreach (var cameraEffect in GameObject.FindObjectsOfType<CameraEffect>())
					{
						cameraEffect.grayscaleType = CameraEffect.GrayscaleType.OutOfCircle;
						cameraEffect.grayscaleCenter = center;
						cameraEffect.grayscaleRadius = radius;
						cameraEffect.grayscaleSmooth = recoverScreenPercent;

						if (cameraEffect.grayscaleColorType == CameraEffect.GrayscaleColorType.Separated)
							mask |= cameraEffect.GetComponent<Camera>().cullingMask;
					}

					foreach (var sceneObject in objects)
					{
						if ((1 << sceneObject.gameObject.layer & mask) != 0)
						{
							Renderer renderer = sceneObject.GetComponent<Renderer>();

							// A scene object without a renderer has nothing to gray.
							if (renderer == null)
								continue;

							Vector3 currentLeft = renderer.bounds.center + Vector3.left * renderer.bounds.extents.x;
							Vector3 currentRight = renderer.bounds.center + Vector3.right * renderer.bounds.extents.x;

							Vector3 currentUp = renderer.bounds.center + Vector3.up * renderer.bounds.extents.y;
							Vector3 currentDown = renderer.bounds.center + Vector3.down * renderer.bounds.extents.y;

							float spriteLeft = Camera.main.WorldToViewportPoint(currentLeft).x;
							float spriteRight = Camera.main.WorldToViewportPoint(currentRight).x;

							float spriteUp = Camera.main.WorldToViewportPoint(currentUp).y;
							float spriteDown = Camera.main.WorldToViewportPoint(currentDown).y;

							float spriteWidth = spriteRight - spriteLeft;
							float spriteHeight = spriteUp - spriteDown;

							sceneObject.useCircleGrayscale = true;
							sceneObject.useHorizontalGrayscale = false;

							// The center is mapped into the sprite's 0-to-1 box. The radius and
							// soft edge are each divided by a single length: the larger side for
							// the radius, and the width for the edge.
							sceneObject.grayscaleCenter.x = (center.x - spriteLeft) / spriteWidth;
							sceneObject.grayscaleCenter.y = (center.y - spriteDown) / spriteHeight;
							sceneObject.grayscaleSmooth = recoverScreenPercent / spriteWidth;
							sceneObject.grayscaleRadius = radius / Mathf.Max(spriteWidth, spriteHeight);

							// 重新更新材質
							sceneObject.SendMessage("UpdateTexture", false);
						}
					}
					break;
			}
		}
		
		/// <summary>
		/// Returns 1 inside the region, 0 beyond its soft edge, and a linear ramp over
		/// smoothDistance in between: with leftX -2 and smoothDistance 1, x -2.5 gives 0.5.
		/// </summary>
		public float GetRecoverValue(Vector3 position)
		{
			float result = 0;

			switch (this.type)
			{
				case (Type.Horizontal):
					if (position.x < leftX - this.smoothDistance)
					{
						result = 0;
					}
					else if (position.x < leftX)
					{
						result = (position.x - (leftX - this.smoothDistance)) / this.smoothDistance;
					}
					else if (position.x < rightX)
					{
						result = 1;
					}
					else if (position.x < rightX + this.smoothDistance) 
					{
						result = (rightX + this.smoothDistance - position.x) / this.smoothDistance;
					}
					else 
					{
						result = 0;
					}
					break;

				case (Type.Circle):
					// Distance is taken in x and y only, ignoring z.
					float distance = Vector2.Distance(position, this.transform.position);

					// Measured against the farther bound, as the drawing and Update do.
					float compareDistance = Mathf.Max(Vector2.Distance(this.left, this.transform.position), Vector2.Distance(this.right, this.transform.position));

					if (distance < compareDistance)
						result = 1;
					else if (distance < compareDistance + this.smoothDistance)
						result = (compareDistance + this.smoothDistance - distance)/this.smoothDistance;
					else
						result = 0;
					break;
			}

			return result;
		}

		/// <summary>
		/// Draws the bounds as vertical lines in Horizontal mode, or as a sphere reaching the
		/// farther bound in Circle mode.
		/// </summary>
		void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.cyan;
			
			switch (this.type)
			{
				case (Type.Horizontal):
					Gizmos.DrawLine(this.left + Vector3.up * 10, this.left + Vector3.down * 10);
					Gizmos.DrawLine(this.right + Vector3.up * 10, this.right + Vector3.down * 10);
					break;

				case (Type.Circle):
					Vector3 compare = this.left;
					
					if (Vector2.Distance(this.transform.position, this.left) < Vector2.Distance(this.transform.position, this.right))
						compare = this.right;
		
					Gizmos.DrawWireSphere(this.transform.position, Vector3.Distance(compare, this.transform.position));
					break;
			}
		}
	}
}

/*
 * Moves a BoxCollider2D character by casting against the scene and translating the transform
 * directly, with no rigidbody involved. Move first pushes the box out of anything within skinWidth
 * on each side. It then resolves the vertical and horizontal parts of the motion with box casts,
 * sliding along slopes and recording collisionFlags and groundSlope, and clamps the combined
 * motion with one more cast. SimpleMove adds gravity over time on top of Move. Update clears the
 * collision state on frames with no Move call, while LateUpdate, RewindMove and the recording
 * methods keep a stack of positions for stepping back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Clock {
	[RequireComponent(typeof(BoxCollider2D))]
	[AddComponentMenu("Scripts/Player/Character Controller 2D New")]
	public class CharacterController2DNew : MonoBehaviour {

		/// <summary>
		/// Horizontal and Verticle skip the pull-out and the checks for that axis and pass that
		/// part of the motion through unchanged; All translates by the motion with no checks at
		/// all.
		/// </summary>
		public enum IgnoreFlag {
			None,
			Horizontal,
			Verticle,
			All
		}

		[RangeAttribute(0,90)]
		public float slopeLimit = 45f;
		[RangeAttribute(0.001f, Mathf.Infinity)]
		public float skinWidth = 5e-2f;
		/// <summary>
		/// Lines cast per side during pull-out; the spacing divides by checkCount - 1, so the value
		/// must stay above 1, and the inspector range keeps it between 3 and 10.
		/// </summary>
		[RangeAttribute(3,10)]
		public int checkCount = 5;
		/// <summary>
		/// Tolerance for the angle and distance comparisons in Move.
		/// </summary>
		float smallNumber = 0.0001f;

		bool isDebuging = false;
		BoxCollider2D collider2d;

		/// <summary>
		/// Shared by Update and Move to detect frames without movement.
		/// </summary>
		bool isNotMoved = false;

		/// <summary>
		/// Positions saved in LateUpdate while recording; RewindMove removes them from the end.
		/// </summary>
		List<Vector3> positionRecordList = new List<Vector3>();
		/// <summary>
		/// Degrees; NaN means no ground was recorded in the last Move.
		/// </summary>
		float groundSlope = 0;

		bool isRecording = false;

		public Vector2 offset {
			get {
				return collider2d != null ? collider2d.offset : Vector2.zero;
			}
		}

		/// <summary>
		/// Bottom centre of the box, ignoring scale. Example: with size.y 2, offset (0, 0.5) and
		/// the position at the origin, this gives (0, -0.5); the setter inverts this, so assigning
		/// (0, -0.5) puts the position back at the origin.
		/// </summary>
		public Vector3 footPosition {
			get {
				return transform.position + Vector3.down * size.y / 2f + (Vector3)offset;
			}

			set {
				transform.position = value + Vector3.up * size.y / 2f - (Vector3)offset;
			}
		}

		public Vector2 size {
			get {
				return collider2d != null ? collider2d.size : Vector2.one;
			}
		}

		public CollisionFlags collisionFlags {
			get;
			private set;
		}

		/// <summary>
		/// groundSlope is only ever assigned NaN or angles whose magnitude is within slopeLimit, so
		/// after a Move this reports whether a ground hit was recorded.
		/// </summary>
		public bool isGrounded  {
			get {
				return !float.IsNaN(groundSlope) && groundSlope - slopeLimit <= smallNumber;
			}
		}

		/// <summary>
		/// Set by Move whenever it ends grounded, before its final translation.
		/// </summary>
		public Vector3 lastStablePosition {
			get;
			set;
		}

		public IgnoreFlag ignoreFlag {
			get;
			set;
		}

		/// <summary>
		/// Rebuilt on every read: all bits set except the layers that Physics2D ignores for this
		/// object's layer.
		/// </summary>
		public int layerMask {
			get {
				int mask = -1;
				int selfLayer = gameObject.layer;
				for( int i = 0; i < 32; i++ )
				{
					if( Physics2D.GetIgnoreLayerCollision( selfLayer, i ) ) mask = mask & ~( 1 << i );
				}
				return mask;
			}
		}

		/// <summary>
		/// When true, Move computes the flags and motion but skips the final translation; the
		/// pull-out and side corrections inside Move still move the transform.
		/// </summary>
		public bool isCheckingCollision {
			get;
			set;
		}

		bool isOnSlope {
			get {
				return groundSlope != 0 && !float.IsNaN(groundSlope);
			}
		}

		/// <summary>
		/// Vertical acceleration used by SimpleMove; Awake copies Physics2D.gravity.y into it.
		/// </summary>
		public float gravity {
			get;
			set;
		}

		/// <summary>
		/// Accumulated vertical speed for SimpleMove, reset to 0 when grounded.
		/// </summary>
		public float fallenSpeed {
			get;
			set;
		}

		// Use this for initialization
		void Awake () {
			collider2d = GetComponent<BoxCollider2D>();

			gravity = Physics2D.gravity.y;
		}

		void Start () {
			lastStablePosition = transform.position;
			isNotMoved = true;
		}
		
		// Update is called once per frame
		void Update () {
			// Update sets isNotMoved and Move clears it; if the next Update still finds it set, no
			// Move ran in between, so collisionFlags and groundSlope are cleared and isGrounded
			// becomes false.
			if (!Helper.isGamePaused) {
				if (isNotMoved) {
					collisionFlags = 0;
					groundSlope = float.NaN;
				}else {
					isNotMoved = true;
				}
			}

			// World rotation is forced back to zero each frame; Move translates with
			// Transform.Translate in self space, so this keeps its offsets aligned with world
			// axes.
			transform.eulerAngles = Vector3.zero;
		}

		void FixedUpdate() {

		}

		void LateUpdate() {

			// One entry per frame while recording, including frames where the character did not
			// move.
			if ((isRecording) && (!Helper.isGamePaused)) {
				positionRecordList.Add(transform.position);
			}
		}

		/// <summary>
		/// Returns the collision flags gathered during this call, or 0 when the game is paused or
		/// ignoreFlag is All; isClingToGround affects only the horizontal pass.
		/// </summary>
		public CollisionFlags Move(Vector2 motion, bool isClingToGround = false, bool onlyChecking = false) {
			if (Helper.isGamePaused) {
				return 0;
			}

			Vector2 resultMotion = Vector2.zero;

			if (ignoreFlag == IgnoreFlag.All) {
				transform.Translate(motion);
				return 0;
			}

			// State is reset up front, so any contact not detected in this call counts as no
			// contact.
			isNotMoved = false;

			collisionFlags = 0;//Reset

			groundSlope = float.NaN;
			
			bool hitGround = false;

			// Casts use the box size scaled by the absolute lossy scale; size (1, 2) at scale (-2,
			// 1) gives (2, 2).
			Vector2 realSize = size;
			realSize.x *= Mathf.Abs(transform.lossyScale.x);
			realSize.y *= Mathf.Abs(transform.lossyScale.y);

			//Pull out Begin.
			//Left, Right, Up, Down.
			int safeCount = 10;
			// On each side, checkCount parallel lines are cast out to half the scaled size plus
			// skinWidth; the nearest hit pushes the box back so that the gap becomes skinWidth.
			// Example: checkCount 5 and a height of 1 give lines spaced 0.25 apart.
			for (int type = 0; type < 4; type++) {
				if ((type == 0 || type == 1) && ignoreFlag == IgnoreFlag.Horizontal) {
					continue;
				}

				if ((type == 2 || type == 3) && ignoreFlag == IgnoreFlag.Verticle) {
					continue;
				}

				// Recomputed for each side because an earlier side may already have translated the
				// transform.
				Vector2 center = transform.TransformPoint(offset);
				//Initial state
				Vector2 cDirection = Vector2.zero;
				float cDistance = 0;
				Vector2 checkDirection = Vector2.zero;
				float checkDistance = 0;

				switch (type) {
                case 0:
                    cDirection = Vector2.left;
                    cDistance = realSize.x / 2 + skinWidth;
                    checkDirection = Vector2.up;
                    checkDistance = realSize.y / (checkCount - 1);
				break;
				
				case 1:
					cDirection = Vector2.right;
                    cDistance = realSize.x / 2 + skinWidth;
                    checkDirection = Vector2.up;
                    checkDistance = realSize.y / (checkCount - 1);
				break;

				case 2:
                    cDirection = Vector2.up;
                    cDistance = realSize.y / 2+ skinWidth;
                    checkDirection = Vector2.right;
                    checkDistance = realSize.x / (checkCount - 1);
				break;

				case 3:
                    cDirection = Vector2.down;
                    cDistance = realSize.y / 2 + skinWidth;
                    checkDirection = Vector2.right;
                    checkDistance = realSize.x / (checkCount - 1);
				break;
				}
				cDirection = transform.TransformDirection(cDirection);

				float minDis = cDistance;

				// The lines start at one end of the box edge and step checkDistance, so the first
				// and last lines run through the box's two corners on that side.
				Vector2 checkBegin = center - checkDirection *  (checkDistance * (checkCount - 1) / 2f);
				for (int lIndex = 0; lIndex < checkCount; lIndex++) {
					foreach (RaycastHit2D info in Physics2D.LinecastAll(checkBegin, checkBegin + cDirection * cDistance, layerMask)) {
						if (info.collider != null && !info.collider.isTrigger && info.collider.gameObject != gameObject) {
							// In each line's results, only the first qualifying hit nearer than
							// the current minimum updates it; the minimum across all lines is
							// kept.
							if (info.distance < minDis) {
								minDis = info.distance;
								break;
							}
						}
					}
					checkBegin += checkDirection * checkDistance;
				}

				// minDis - cDistance is zero or negative, so this moves the box against
				// cDirection; with cDistance 0.55 and a hit at 0.4, it moves back 0.15.
				Vector2 pullOutDirection = cDirection * (minDis - cDistance);
				if (isDebuging && pullOutDirection.magnitude != 0) {
					Debug.Log("Pull out distance: " + pullOutDirection);
				}
				transform.Translate(pullOutDirection);
			}
			//Pull out End.

			//Check collision.
			
			Vector2 center_ = transform.TransformPoint(offset);
			float angle = transform.eulerAngles.z;

			if (ignoreFlag == IgnoreFlag.Verticle) {
				resultMotion.y = motion.y;
			} else if (motion.y != 0) {
				Vector2 _motion = new Vector2(0, motion.y);

				if (isDebuging) {
					Debug.Log("Begin verticle check, check motion:" + _motion.x + " " + _motion.y);
				}
				
				//Detect collision.
				int verticleSafeCount = 0;
				// Each pass casts the box along the remaining vertical motion plus skinWidth and
				// acts on the first non-trigger hit that is not a side hit; safeCount caps the
				// passes at 10.
				while (_motion.magnitude != 0 && verticleSafeCount < safeCount)
				{
					verticleSafeCount++;

					bool breakLoop = false;

					foreach (RaycastHit2D info in Physics2D.BoxCastAll(center_, realSize, angle, _motion.normalized, _motion.magnitude + skinWidth, layerMask))
					{
						if (info.collider != null && !info.collider.isTrigger) {
							//Check hit direction
							CollisionFlags curHitFlags = CollisionFlags.None;

							// Angle of the normal from vertical in degrees; the sign of normal.y
							// alone decides the kind of hit, and groundSlope is recorded only when
							// the angle is within slopeLimit.
							float checkAngle = Mathf.Atan(info.normal.x / info.normal.y) * Mathf.Rad2Deg;
							if (info.normal.y > 0) {
								//Hit ground
								curHitFlags = CollisionFlags.Below;
								if (Mathf.Abs(checkAngle) - slopeLimit < smallNumber) {
									groundSlope = checkAngle;
								}
							}else if (info.normal.y < 0) {
								//Hit Head
								curHitFlags = CollisionFlags.Above;
							}else {
								//Hit sides
								curHitFlags = CollisionFlags.Sides;
							}
							
							if (isDebuging) {
								Debug.Log("Hit: " + info.collider.gameObject.name + " Dis: " + info.distance);
							}
							
							collisionFlags = collisionFlags | curHitFlags;

							switch (curHitFlags) {
							case CollisionFlags.Below:
							//Hit ground.
								if (isDebuging) {
									Debug.Log("Hit below");
								}

								//Translate a little to ensure skinWidth.
								if (info.distance - skinWidth > smallNumber) {

									// Advances up to the hit but leaves a skinWidth gap; a
									// distance of 0.3 with skinWidth 0.05 advances 0.25.
									Vector2 translateGround = _motion.normalized * (info.distance - skinWidth);

									resultMotion += translateGround;

									_motion -= translateGround;
								}

								// On a walkable floor the fall stops. On a steeper floor
								// groundSlope is still NaN, so the remaining motion is turned
								// along the slope with its length kept: y = -1 at 60 degrees gives
								// x ≈ 0.577, and scaling by 1/1.155 gives about (0.5, -0.866).
								// Because breakLoop stays false, that redirected motion is added
								// after the hit loop.
								if (isGrounded) {
									_motion = Vector2.zero;
									breakLoop = true;
								}else  {
									_motion.x = _motion.y / -Mathf.Tan(checkAngle * Mathf.Deg2Rad);
									_motion *= Mathf.Abs(_motion.y) / _motion.magnitude;
									if (isDebuging && float.IsNaN(_motion.x)) {
										Debug.LogError("Error happened");
									}
								}
							break;

							case CollisionFlags.Above:
							//Hit head.
								if (isDebuging) {
									Debug.Log("Hit above");
								}

								//Translate a little to ensure skinWidth.
								if (info.distance - skinWidth > smallNumber) {

									Vector2 translateSky = _motion.normalized * (info.distance - skinWidth);

									resultMotion += translateSky;

									_motion -= translateSky;
								}

								// A ceiling ends the vertical motion after the gap is closed.
								_motion = Vector2.zero;

								breakLoop = true;
							break;

							case CollisionFlags.Sides:
							//Hit Side..
								if (isDebuging) {
									Debug.Log("Hit sides");
								}

								// A hit with a horizontal normal shifts the transform and the cast
								// centre by distance - skinWidth along the sign of normal.x, and
								// the next hit in the same cast is then examined.
								Vector2 movementDirection = Vector2.zero;

								Vector2 pullOutDirection = Vector2.zero;
								if (info.normal.x > 0) {
									movementDirection.x = 1;
								}else {
									movementDirection.x = -1;
								}

								pullOutDirection = movementDirection * (info.distance - skinWidth);
								
								center_ += pullOutDirection;
								transform.Translate(pullOutDirection);
								continue;
							}
							break;
						}
					}
					// Reached when no hit stopped the pass: the rest of the motion is taken whole
					// and the loop ends.
					if (!breakLoop) {
						resultMotion += _motion;
						
						_motion = Vector2.zero;
					}
				}
				
				if (isDebuging && verticleSafeCount == safeCount) {
					Debug.LogError("Out of safe count!");
				}
			}
			
			if (ignoreFlag == IgnoreFlag.Horizontal) {
				resultMotion.x = motion.x;
			} else if (motion.x != 0) {

				Vector2 _motion = new Vector2(motion.x, 0);

				// When clinging to walkable ground, the step gets a vertical part along the slope
				// found by this call's vertical pass: at groundSlope -20 degrees, x 0.3 gives y ≈
				// 0.109.
				if (isClingToGround && isGrounded) {
					_motion.y = -Mathf.Tan(groundSlope * Mathf.Deg2Rad) * _motion.x;
				}

				if (isDebuging) {
					Debug.Log("Begin horizontal check, check motion:" + _motion.x + " " + _motion.y);
				}
				
				//Detect collision.
				int horizontalSafeCount = 0;
				while (_motion.magnitude > 0 && horizontalSafeCount < safeCount)
				{
					horizontalSafeCount++;
					
					bool breakLoop = false;
					
					// Casts start from the position already reached by resultMotion, because the
					// transform is not moved until the end.
					foreach (RaycastHit2D info in Physics2D.BoxCastAll(center_ + resultMotion, realSize, angle, _motion.normalized, _motion.magnitude + skinWidth, layerMask))
					{
						if (info.collider != null && !info.collider.isTrigger) {
							
							//Check hit direction
							float checkAngle = Mathf.Atan(info.normal.x / info.normal.y) * Mathf.Rad2Deg;

								CollisionFlags curHitFlags = CollisionFlags.None;

								//Check hit direction horizontal
								if (!float.IsNaN(checkAngle)) {
									// Normals at or above slopeLimit count as walls, and a
									// horizontal normal gives ±90 degrees so it lands here too; a
									// NaN angle leaves the hit unclassified.
									if (Mathf.Abs(checkAngle) - slopeLimit > -smallNumber) {
										curHitFlags = CollisionFlags.Sides;
							//Only extreme slope
									}else if (info.normal.y > 0f) {
										curHitFlags = CollisionFlags.Below;
									}else {
										curHitFlags = CollisionFlags.Above;
									}
								}
								
								collisionFlags = collisionFlags | curHitFlags;

								//Get Wow Bug
								if ((collisionFlags & CollisionFlags.Below) != 0 && (collisionFlags & CollisionFlags.Above) != 0) {
									// Once both Below and Above have been flagged in this call,
									// the hit is handled as a wall and stops the motion.
									curHitFlags = CollisionFlags.Sides;
								}
								
								if (isDebuging) {
									Debug.Log("Hit: " + info.collider.gameObject.name + " Dis: " + info.distance);
								}
								
								// Stays true only when the hit was already within the skin gap, so
								// no advance was made.
								bool isFirstHit = true;
								
								//Translate a little to ensure skinWidth.
								if (info.distance - skinWidth > smallNumber) {
									
									Vector2 translateGround = _motion.normalized * (info.distance - skinWidth);

									resultMotion += translateGround;

									_motion -= translateGround;
									isFirstHit = false;
								}else if (info.distance == 0) {
									// A cast that starts in contact stops the horizontal motion at
									// once.
									_motion = Vector2.zero;

									breakLoop = true;
									break;
								}
								
								switch (curHitFlags) {
								case CollisionFlags.Sides:
									//Hit Side..
									if (isDebuging) {
										Debug.Log("Hit sides");
									}
									
									_motion = Vector2.zero;
									
									breakLoop = true;
									break;
								case CollisionFlags.Below:
									//Hit ground.
									if (isDebuging) {
										Debug.Log("Hit below");
									}

									// The remaining motion is bent along the floor. On flat ground
									// where no advance was made, it is added whole below;
									// otherwise breakLoop makes the while loop cast again along
									// the new direction.
									groundSlope = checkAngle;

									_motion.y = _motion.x * -Mathf.Tan(groundSlope * Mathf.Deg2Rad);

									if (isFirstHit && checkAngle == 0) {
										breakLoop = false;
									}else {
										breakLoop = true;
									}
									break;
								case CollisionFlags.Above:
									//Hit head.
									if (isDebuging) {
										Debug.Log("Hit above");
									}

									// Along a ceiling, the same tangent formula is applied with
									// the hit's angle, and the loop then casts again with that
									// motion.
									_motion.y = _motion.x * -Mathf.Tan(checkAngle * Mathf.Deg2Rad);
									breakLoop = true;
									break;
								}
							break;
						}
					}
					if (!breakLoop) {
						resultMotion += _motion;
						
						_motion = Vector2.zero;
					}
				}
				
				if (isDebuging && horizontalSafeCount == safeCount) {
					Debug.LogError("Out of safe count!");
				}
			}
			
			//Final detection.
			if (resultMotion.magnitude != 0) {
				Vector2 resultMotionDirection = resultMotion;
				
				// One cast runs from the starting centre along the whole result; on a hit, the
				// motion is scaled by the hit distance over its length, so a length of 0.5 and a
				// hit at 0.3 keep 60%.
				RaycastHit2D info = Physics2D.BoxCast(center_, realSize, 0f, resultMotionDirection.normalized, resultMotionDirection.magnitude + skinWidth, layerMask);
				if (info.collider != null && !info.collider.isTrigger) {
					resultMotion *= info.distance / resultMotionDirection.magnitude;
				}
			}
			
			// Takes the position before the final translation, including pull-out and side
			// corrections.
			if (isGrounded) {
				lastStablePosition = transform.position;
			}
			
			if (!isCheckingCollision) {
				transform.Translate(resultMotion);
			}
			
			return collisionFlags;
		}

		public bool SimpleMove(Vector2 speed) {
			if (isDebuging) {
				Debug.Log("SimpleMove: " + speed.x + " " + speed.y);
			}
			// fallenSpeed grows on each call: with gravity -9.81 and deltaTime 0.02, the first
			// call gives -0.196 and a vertical step of about -0.0039.
			fallenSpeed += gravity * Time.deltaTime;
			
			Vector2 motion = new Vector2(speed.x, fallenSpeed);
			
			Move(motion * Time.deltaTime, true);
			
			// Landing resets the fall speed, so the next fall starts from zero.
			if (isGrounded) {
				fallenSpeed = 0;
			}
			
			return isGrounded;
		}

		/// <summary>
		/// Moves to the last recorded position and drops it. Returns true once the list is empty,
		/// including when it already was, and false while the game is paused.
		/// </summary>
		public bool RewindMove() {
			if (Helper.isGamePaused) {
				return false;
			}else {
				if (positionRecordList.Count == 0) {
					return true;
				}
				
				transform.Translate(positionRecordList[positionRecordList.Count - 1] - transform.position);
				
				positionRecordList.RemoveAt(positionRecordList.Count - 1);
			}
			
			return positionRecordList.Count == 0 ? true : false;
		}

		float CheckGround() {
			Vector2 center_ = transform.TransformPoint(offset);

			Vector2 realSize = size;
			realSize.x *= transform.lossyScale.x;
			realSize.y *= transform.lossyScale.y;

			
			foreach (RaycastHit2D info in Physics2D.BoxCastAll(center_, realSize, 0f, Vector2.down, skinWidth, layerMask))
			{
				if (info.collider != null && info.collider != collider2d && !info.collider.isTrigger) {
					return Mathf.Atan(info.normal.x / info.normal.y);
				}
			}
			
			return float.NaN;
		}
		
		bool isColliderValid(Collider2D collider) {
			return collider.gameObject != gameObject && !collider.isTrigger;
		}

		/// <summary>
		/// The start position becomes the oldest entry, so a full rewind ends there.
		/// </summary>
		public void StartRecording(Vector3 startPosition) {
			isRecording = true;
			positionRecordList.Clear();
			positionRecordList.Add(startPosition);
		}

		public void StopRecording() {
			isRecording = false;
		}
	}
}

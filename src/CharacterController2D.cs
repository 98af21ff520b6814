/*
 * Drives a Rigidbody2D character made of a box body with a circle at its top and bottom, steering
 * it by setting the body's velocity on each physics step. Callers set an intended velocity with
 * Jump, Move or SimpleMove. The collision callbacks collect contacts on layers in layerMask.
 * FixedUpdate then classifies those contacts with CheckCollision, trims the velocity or projects
 * it onto the ground slope, writes it to the rigidbody, adds gravity and clears the contacts. In
 * edit mode, Start creates the rigidbody and the three colliders when any is missing, and Update
 * keeps their sizes matched to offset, radius and height.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Clock {
	[ExecuteInEditMode]
	[AddComponentMenu("Scripts/Player/Character Controller 2D")]
	public sealed class CharacterController2D : MonoBehaviour
	{
		/// <summary>
		/// Returned by CheckGround; part and hitInfo are filled only when isHit is true.
		/// </summary>
		public struct CheckGroundResult
		{
			public bool isHit;
			
			public CollisionPart part;
			
			public RaycastHit2D hitInfo;
		}
		
		/// <summary>
		/// Built by CheckCollision from one step's contacts; when several side contacts exist,
		/// sideDirection holds the last one classified.
		/// </summary>
		public struct CollisionCheckResult
		{
			public CollisionFlags flags;
			
			//'Left' or 'Right'. 'Up' and 'Down' are discard, use CollisionFlags to detect.
			public CollisionFlagSidesDirection sideDirection;
		}
		
		public enum CollisionPart
		{
			None,
			Head,
			Body,
			Feet
		}
		
		/// <summary>
		/// Steepest walkable surface in degrees; ground slopes elsewhere are in radians, so
		/// comparisons convert with Deg2Rad.
		/// </summary>
		public float slopeLimit = 30f;
		public float skinWidth = 0.08f;
		public float minMoveDistance = 0.001f;
		
		/// <summary>
		/// offset, radius and height describe the whole shape in local space; SyncCollision derives
		/// the three colliders from them.
		/// </summary>
		public Vector2 offset;
		public float radius;
		public float height;
		
		/// <summary>
		/// One bit per physics layer; contacts and ground casts only consider layers whose bit is
		/// set, and Awake replaces any serialized value with GetDefaultLayerMask.
		/// </summary>
		[HideInInspector]
		public LayerMask layerMask;

		[SerializeField]
		[HideInInspector]
		private BoxCollider2D bodyColl;
		
		[HideInInspector]
		[SerializeField]
		private CircleCollider2D headColl;
		
		[SerializeField]
		[HideInInspector]
		private CircleCollider2D feetColl;
		
		/// <summary>
		/// Uses the contact state from the last FixedUpdate first, then falls back to a feet cast
		/// where a limit of 0 selects slopeLimit.
		/// </summary>
		public bool isGrounded
		{
			get
			{
				return isTouchingGround || CheckGround(layerMask, 0f).isHit;
			}
		}
		
		/// <summary>
		/// Same as isGrounded, but the cast accepts only surfaces up to 15 degrees, or up to
		/// slopeLimit if that is lower; for example, slopeLimit 30 gives a 15 degree cast.
		/// </summary>
		public bool isStablyGrounded
		{
			get
			{
				return isTouchingGround || CheckGround(layerMask, Mathf.Min(15f, slopeLimit)).isHit;
			}
		}
		
		public Vector2 bodyCenter
		{
			get
			{
				return (Vector2)transform.position + bodyColl.offset;
			}
		}
		
		public Vector2 headCenter
		{
			get
			{
				return (Vector2)transform.position + headColl.offset;
			}
		}
		
		public Vector2 feetCenter
		{
			get
			{
				return (Vector2)transform.position + feetColl.offset;
			}
		}
		
		/// <summary>
		/// Bottom of the feet circle in world space; the collider offsets are added to the position
		/// directly, without the transform's rotation or scale.
		/// </summary>
		public Vector2 feetPosition
		{
			get
			{
				return feetCenter + Vector2.down * feetColl.radius;
			}
		}
		
		/// <summary>
		/// Set by Move, SimpleMove and Jump; while false, FixedUpdate neither projects velocity
		/// onto slopes nor adds gravity.
		/// </summary>
		public bool useGravity{
			get;
			private set;
		}
		
		/// <summary>
		/// Intended velocity; FixedUpdate adjusts a copy before writing it to the Rigidbody2D and
		/// accumulates gravity into this value itself.
		/// </summary>
		public Vector2 velocity
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Filled by the collision callbacks and emptied at the end of each FixedUpdate, so
		/// CheckCollision sees the contacts reported since the previous step.
		/// </summary>
		private List<ContactPoint2D> contactList;
		
		/// <summary>
		/// Radians, atan(normal.x / normal.y), of the steepest feet contact in the last
		/// CheckCollision; 0 when there was none.
		/// </summary>
		private float groundSlope;
		
		private bool isTouchingGround;
		
		private bool isJumping;
		
		private void Awake()
		{
			contactList = new List<ContactPoint2D>();
			
			// Computed from the Physics2D layer collision matrix for this object's layer.
			layerMask = GetDefaultLayerMask();
		}

		private void Start()
		{
			// Setup runs only when Helper.isInEditMode is true and the rigidbody or any of the
			// three colliders is missing; 3D and 2D colliders are removed first so that only the
			// three built here remain.
			if (Helper.isInEditMode)
			{
				if (GetComponent<Rigidbody2D>() == null
				    || bodyColl == null
				    || headColl == null
				    || feetColl == null)
				{
					//Remove all collider inside the Player container
					foreach (Collider c in GetComponents<Collider>())
					{
						DestroyImmediate(c);
					}
					
					foreach (Collider2D c2d in GetComponents<Collider2D>())
					{
						DestroyImmediate(c2d);
					}
					
					//Try to Get Size From SpriteRenderer.
					SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
					if (spriteRenderer != null)
					{
						// Sprite bounds are in world space; the centre is converted to local space
						// for offset, and a 1 x 2 sprite gives radius 0.5 and height 2.
						offset = transform.InverseTransformPoint(spriteRenderer.bounds.center);
						height = spriteRenderer.bounds.size.y;
						radius = spriteRenderer.bounds.size.x / 2f;
					}
					else
					{
						offset = Vector2.zero;
						height = 1f;
						radius = 0.5f;
					}
					
					//Create Components
					gameObject.AddComponent<Rigidbody2D>();
					bodyColl = gameObject.AddComponent<BoxCollider2D>();
					headColl = gameObject.AddComponent<CircleCollider2D>();
					feetColl = gameObject.AddComponent<CircleCollider2D>();
					
					//Fix the size
					SyncCollision();
				}
			}
		}
		
		private void Update()
		{
			SyncCollision();
		}

		private void FixedUpdate()
		{
			// Contacts are classified first because every later step reads the flags, and
			// CheckCollision also refreshes groundSlope and isTouchingGround.
			CollisionCheckResult result = CheckCollision();
			
			//Curtail velocity on collision.
			if ((result.flags & CollisionFlags.Sides) != 0)
			{
				// Only velocity pointing into the wall is removed, so the character can still move
				// away from it.
				if ((result.sideDirection == CollisionFlagSidesDirection.Left && velocity.x < 0) ||
				    (result.sideDirection == CollisionFlagSidesDirection.Right && velocity.x > 0))
				{
					velocity = new Vector2(0f, velocity.y);
				}
			}
			
			Vector2 resultVelocity = velocity;
			
			if ((result.flags & CollisionFlags.Below) != 0)
			{
				// On walkable ground the velocity is projected onto the line of the slope, which
				// removes the part pushing into the surface.
				if (Mathf.Abs(groundSlope) <= slopeLimit * Mathf.Deg2Rad)
				{
					if (useGravity && !GetComponent<Rigidbody2D>().isKinematic)
					{
						// This vector is perpendicular to the contact normal and points uphill,
						// and the signed cosine keeps the direction of travel. On flat ground the
						// slope is 0 and Mathf.Sign(0) is 1, so the vector is (-1, 0); velocity
						// (3, -2) then projects to -3 and becomes (3, 0).
						Vector2 groundNormal = new Vector2(-Mathf.Sign(groundSlope) * Mathf.Cos(groundSlope), 
						                                   Mathf.Abs(Mathf.Sin(groundSlope)));
						
						float projectionLength = velocity.magnitude * Mathf.Cos(Vector2.Angle(velocity, groundNormal) * Mathf.Deg2Rad);
						
						resultVelocity = groundNormal * projectionLength;
					}
				}
			}else
			{
				// When there is no ground contact but a feet contact steeper than slopeLimit,
				// velocity is projected onto that slope's line using a downhill tangent, so the
				// character moves along the slope.
				if (Mathf.Abs(groundSlope) > slopeLimit * Mathf.Deg2Rad)
				{
					if (useGravity && !GetComponent<Rigidbody2D>().isKinematic)
					{
						Vector2 groundNormal = new Vector2(Mathf.Sign(groundSlope) * Mathf.Abs(Mathf.Cos(groundSlope)), 
						                                   -Mathf.Abs(Mathf.Sin(groundSlope)));
						
						float projectionLength = velocity.magnitude * Mathf.Cos(Vector2.Angle(velocity, groundNormal) * Mathf.Deg2Rad);
						
						resultVelocity = groundNormal * projectionLength;
					}
				}
			}
			
			// A ceiling contact removes only the vertical part of the velocity sent this step.
			if ((result.flags & CollisionFlags.Above) != 0)
			{
				resultVelocity.y = 0f;
			}
			
			GetComponent<Rigidbody2D>().velocity = resultVelocity;
			
			// Gravity is added to the stored velocity after the rigidbody was set, so it takes
			// effect on the next step; on ground the stored vertical speed is reset to 0 so it
			// does not build up while standing.
			if (useGravity && !GetComponent<Rigidbody2D>().isKinematic)
			{
				velocity += Physics2D.gravity * Time.fixedDeltaTime;
				
				if ((result.flags & CollisionFlags.Below) != 0)
				{
					velocity = new Vector2(velocity.x, 0f);
				}
			}
			
			contactList.Clear();
			
			// A jump keeps gravity off until the first step without a ground contact, so the
			// vertical reset above cannot cancel the take-off velocity.
			if (isJumping && (result.flags & CollisionFlags.Below) == 0)
			{
				isJumping = false;
				useGravity = true;
			}
		}
		
		private void OnCollisionEnter2D(Collision2D other)
		{
			// Bit test: a collider on layer 8 passes only when bit 1 << 8 (256) is set in
			// layerMask.
			if ((layerMask.value & (1 << other.collider.gameObject.layer)) != 0)
			{
				contactList.AddRange(other.contacts);
			}
		}
		
		private void OnCollisionStay2D(Collision2D other)
		{
			if ((layerMask.value & (1 << other.collider.gameObject.layer)) != 0)
			{
				contactList.AddRange(other.contacts);
			}
		}
		
		private void OnCollisionExit2D(Collision2D other)
		{
		}
		
		private float GetFixedDistance(RaycastHit2D hitInfo)
		{
			Vector2 normal = hitInfo.point - hitInfo.centroid;
			float localY = transform.InverseTransformPoint(hitInfo.point).y - offset.y;
			
			float slope = Mathf.Atan(normal.x / normal.y);
			float fixedY = -(height / 2 - radius + Mathf.Cos(slope) * feetColl.radius + skinWidth * 0.5f);
			
			return (localY - fixedY);
		}
		
		/// <summary>
		/// Casts the feet circle along Physics2D.gravity for skinWidth and returns the first
		/// non-trigger hit on another collider whose normal is within limit degrees of straight up.
		/// A limit of 0 or less selects slopeLimit, and the layer argument is used as a layer mask.
		/// </summary>
		public CheckGroundResult CheckGround(int layer, float limit = 0f)//limit <= 0 use slopeLimit
		{
			if (limit <= 0f)
			{
				limit = slopeLimit;
			}
			
			CheckGroundResult result = new CheckGroundResult();
			result.isHit = false;
			
			foreach (RaycastHit2D info in Physics2D.CircleCastAll(feetCenter, 
			                                                      feetColl.radius, 
			                                                      Physics2D.gravity, 
			                                                      skinWidth, 
			                                                      layer))
			{
				if (!info.collider.isTrigger && 
				    IsOtherCollider(info.collider) && 
				    Vector2.Angle(Vector2.up, info.normal) <= limit)
				{
					result.isHit = true;
					result.hitInfo = info;
					result.part = CollisionPart.Feet;
					break;
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Sorts each stored contact by the part of this character it touched (otherCollider) and
		/// by its height relative to offset. Feet and head contacts split into ground, ceiling or
		/// side by slope; body contacts count as side hits when the normal has a horizontal part.
		/// Example: a feet contact with normal (0.6, 0.8) has slope atan(0.75), about 36.9 degrees,
		/// which exceeds 30 and sets Sides with direction Left.
		/// </summary>
		private CollisionCheckResult CheckCollision()
		{
			CollisionCheckResult result = new CollisionCheckResult();
			
			result.flags = 0;
			
			// Of the feet contacts, the one with the largest absolute slope is kept.
			groundSlope = 0f;
			
			isTouchingGround = false;
			
			foreach (ContactPoint2D contact in contactList)
			{
				// Measured from offset, the centre of the colliders.
				Vector2 localPosition = (Vector2)transform.InverseTransformPoint(contact.point) - offset;
				
				float slope = Mathf.Atan(contact.normal.x / contact.normal.y);
				
				// Feet contacts only count when they lie below the bottom of the box; the box
				// covers height - 2*radius, centred on offset.
				if (contact.otherCollider == feetColl && localPosition.y < -(height / 2 - radius))
				{
					if (Mathf.Abs(slope) > Mathf.Abs(groundSlope))
					{
						groundSlope = slope;
					}
					
					if (Mathf.Abs(slope) <= slopeLimit * Mathf.Deg2Rad)
					{
						result.flags |= CollisionFlags.Below;
						
						isTouchingGround = true;
					}else
					{
						result.flags |= CollisionFlags.Sides;
						
						// For a feet contact with normal.y > 0, a positive slope means normal.x >
						// 0, which is reported as Left, the same mapping as body contacts.
						if (slope > 0f)
						{
							result.sideDirection = CollisionFlagSidesDirection.Left;
						}else
						{
							result.sideDirection = CollisionFlagSidesDirection.Right;
						}
					}
				}
				
				if (contact.otherCollider == headColl && localPosition.y > (height / 2 - radius))
				{
					if (Mathf.Abs(slope) <= slopeLimit * Mathf.Deg2Rad)
					{
						result.flags |= CollisionFlags.Above;
					}else
					{
						result.flags |= CollisionFlags.Sides;
						
						// Under the head normal.y is negative, so a positive slope means normal.x
						// < 0, reported as Right.
						if (slope > 0f)
						{
							result.sideDirection = CollisionFlagSidesDirection.Right;
						}else
						{
							result.sideDirection = CollisionFlagSidesDirection.Left;
						}
					}
				}
		
				if (contact.otherCollider == bodyColl 
				    && localPosition.y >= -(height / 2 - radius) 
				    && localPosition.y <= (height / 2 - radius))
				{
					// A purely vertical normal sets no side flag here.
					if (contact.normal.x > 0f)
					{
						result.flags |= CollisionFlags.Sides;
						result.sideDirection = CollisionFlagSidesDirection.Left;
					}
					else if (contact.normal.x < 0f)
					{
						result.flags |= CollisionFlags.Sides;
						result.sideDirection = CollisionFlagSidesDirection.Right;
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// True when any of the three colliders touches other according to Physics2D's current
		/// contact state.
		/// </summary>
		public bool IsInTrigger(Collider2D other)
		{
			bool headInTrigger = Physics2D.IsTouching(headColl, other);
			bool bodyInTrigger = Physics2D.IsTouching(bodyColl, other);
			bool feetInTrigger = Physics2D.IsTouching(feetColl, other);
			
			return headInTrigger || bodyInTrigger || feetInTrigger;
		}
		
		/// <summary>
		/// Runs only in edit mode: the box is 2*radius wide and height - 2*radius tall, and the
		/// circles sit on its top and bottom edges with the radius enlarged by 1%. Example: height
		/// 2 and radius 0.5 give a 1 x 1 box and circle centres at offset ± (0, 0.5) with radius
		/// 0.505.
		/// </summary>
		private void SyncCollision()
		{
			if (Helper.isInEditMode)
			{
				bodyColl.offset = offset;
				bodyColl.size = new Vector2(radius * 2f, height - radius * 2f);
				
				headColl.offset = offset + new Vector2(0f, height / 2 - radius);
				headColl.radius = radius * 1.01f;
				
				feetColl.offset = offset - new Vector2(0f, height / 2 - radius);
				feetColl.radius = radius * 1.01f;
				
				GetComponent<Rigidbody2D>().fixedAngle = true;
				GetComponent<Rigidbody2D>().isKinematic = false;
			}
		}
		
		//Public
		public void Jump(Vector2 velocity)
		{
			// Gravity stays off until FixedUpdate sees a step without ground contact.
			isJumping = true;
			
			this.useGravity = false;
			
			this.velocity = velocity;
		}
		
		public void Move(Vector2 velocity)
		{
			// Gravity stays off until SimpleMove or a finished jump turns it back on, so the
			// velocity given here is used as is.
			this.useGravity = false;
			
			this.velocity = velocity;
		}
		
		public void SimpleMove(float speed)
		{
			this.useGravity = true;
			
			// Only the horizontal speed is replaced; the vertical part keeps the gravity
			// accumulated by FixedUpdate.
			this.velocity = new Vector2(speed, this.velocity.y);
		}
		
		/// <summary>
		/// Used by CheckGround to skip the character's own colliders; null counts as not other.
		/// </summary>
		private bool IsOtherCollider(Collider2D collider2D)
		{
			if (collider2D == null)
			{
				return false;
			}
			
			return collider2D != bodyColl && collider2D != headColl && collider2D != feetColl;
		}
		
		/// <summary>
		/// Starts with all 32 bits set and clears each layer that Physics2D ignores for this
		/// object's layer; if only layer 9 is ignored, the result is ~(1 &lt;&lt; 9).
		/// </summary>
		public int GetDefaultLayerMask()
		{
			int mask = -1;
			int selfLayer = gameObject.layer;
			for( int i = 0; i < 32; i++ )
			{
				if( Physics2D.GetIgnoreLayerCollision( selfLayer, i ) ) mask = mask & ~( 1 << i );
			}
			return mask;
		}
	}
}

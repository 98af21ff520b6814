/*
 * Draws a stack of ring counters, one child sprite per phase, with a pointer that turns toward the
 * top counter's angle. Each counter is a child holding a SpriteRenderer and a CircleEffect whose
 * theta is a 0–1 percent times 360, and the last list entry is the active one. Every frame, Update
 * re-sorts the renderers around this object's own sorting order, reapplies the shared fade alpha,
 * and moves the pointer at pointerSpeed until it reaches the active counter's percent. AddCounter
 * and RemoveCounter start coroutines that blend the old top's color over fadeTime, while
 * ShowEffect and HideEffect drive alpha, and a finished hide destroys this object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Clock {
	[AddComponentMenu("Scripts/Object/Counter Effect")]
	[ExecuteInEditMode]
	public class CounterEffect : MonoBehaviour {
		public Color pointerColor = Color.white;
		public Color deactivateColor = Color.red;
		public Color activateColor = Color.blue;
		/// <summary>
		/// Base tint of this object's sprite, captured in Start; UpdateColor reuses its RGB for
		/// this object and the Arrow child and replaces only the alpha.
		/// </summary>
		private Color selfColor = Color.white;
		
		/// <summary>
		/// Seconds used for pointer glides and color blends; it is a divisor in every speed, so
		/// zero gives infinite speeds.
		/// </summary>
		[Range(0f, 1f)]
		public float fadeTime = 0.3f;
		
		public Sprite counterSprite;
		public Material counterMaterial;
		public Sprite pointerSprite;
		
		/// <summary>
		/// Overall fade level: written directly to the pointer, self and arrow alpha, and
		/// multiplied into each counter's alpha.
		/// </summary>
		[Range(0f, 1f)]
		public float alpha;
		
		private float _pointerPercent;
		/// <summary>
		/// Pointer speed in percent per second; zero means the pointer snaps to the active counter
		/// every frame.
		/// </summary>
		private float pointerSpeed;
		/// <summary>
		/// Alpha change per second, set by ShowEffect (positive) or HideEffect (negative).
		/// </summary>
		private float deltaAlpha;
		
		/// <summary>
		/// Counter children in creation order; the last one is the active counter and gets the
		/// highest sorting order of the counters.
		/// </summary>
		private List<GameObject> counterGOList = new List<GameObject>();
		private bool isDestroying = false;
		
		private GameObject activateCounterGO {
			get {
				if(counterGOList.Count > 0) {
					return counterGOList[counterGOList.Count - 1];
				}
				else {
					return null;
				}
			}
		}
		
		/// <summary>
		/// Looked up by name on every access, so a child named "Pointer" must exist or the
		/// .gameObject access throws.
		/// </summary>
		private GameObject pointerGO {
			get {
				return transform.Find("Pointer").gameObject;
			}
		}
		
		public GameObject arrowGO {
			get {
				return transform.Find("Arrow").gameObject;
			}
		}
		
		/// <summary>
		/// Rotates the pointer clockwise by using a negative Z angle, e.g. 0.25 gives -90 degrees;
		/// NaN is only logged and is still applied.
		/// </summary>
		public float pointerPercent {
			get {
				return this._pointerPercent;
			}
			set {
				this._pointerPercent = value;
				if(float.IsNaN(this._pointerPercent)) {
					Debug.Log("Pointer percent error");
				}
				if(this.pointerGO != null) {
					this.pointerGO.transform.localEulerAngles = new Vector3(0f, 0f, this._pointerPercent * -360f);
				}
			}
		}
		
		///////////////////////////////////////////////////////////////
		// Lifecycle
		void Start() {
			selfColor = GetComponent<SpriteRenderer>().color;
		}
		
		// Reset
		public void InitSingle() {
			if(counterGOList != null) {
				foreach(GameObject counterGO in counterGOList) {
					Destroy(counterGO);
				}
				counterGOList.Clear();
			}
			
			if(counterGOList == null) {
				counterGOList = new List<GameObject>(1);
			}
			
			CreateCounterInternal(0f, true);
			pointerPercent = ClockwiseAngleToPercent(activateCounterGO.GetComponent<CircleEffect>().theta);
			UpdateSortingOrder();
			UpdateColor();
		}
		
		// Reset
		public void Init(float[] percentList) {
			if(counterGOList != null) {
				foreach(GameObject counterGO in counterGOList) {
					Destroy(counterGO);
				}
				counterGOList.Clear();
			}
			
			if(counterGOList == null) {
				counterGOList = new List<GameObject>(percentList.Length);
			}
			
			foreach(float p in percentList) {
				// Only the last entry is created active: with three percents, the third call sees
				// Count 2, and 3 - 2 == 1 is true.
				CreateCounterInternal(p, percentList.Length - counterGOList.Count == 1);
			}
			
			// Calculate pointer.
			if(activateCounterGO != null) {
				pointerPercent = ClockwiseAngleToPercent(activateCounterGO.GetComponent<CircleEffect>().theta);
			}
			
			UpdateSortingOrder();
			UpdateColor();
		}
		
		/// <summary>
		/// Per-second color step that takes the activate color to the deactivate color in fadeTime.
		/// </summary>
		private Color counterColorSpeed {
			get {
				return (this.deactivateColor - this.activateColor) / this.fadeTime;
			}
		}
		
		public void AddCounter(float percent = 0f) {
			// Sets a speed that brings the pointer to the new percent in fadeTime, e.g. pointer
			// 0.6, new 0, fadeTime 0.3 gives -2 per second.
			this.pointerSpeed = (percent - this.pointerPercent) / this.fadeTime;
			
			// Started before the new counter is added, so Count - 1 still indexes the old top,
			// which fades to the deactivate color.
			StartCoroutine("DeactivateCounterColor", this.counterGOList.Count - 1);
			
			this.CreateCounterInternal(percent, true);
		}
		
		IEnumerator DeactivateCounterColor(int index) {
			SpriteRenderer spriteRenderer = this.counterGOList[index].GetComponent<SpriteRenderer>();
			Color deltaColor = this.deactivateColor - spriteRenderer.color;
			// Only RGB is blended, because UpdateColor owns each counter's alpha every frame.
			deltaColor.a = 0f;
			Color colorChangeSpeed = deltaColor / this.fadeTime;
			float curTime = 0f;
			// Uses a constant rate until the summed deltaTime reaches fadeTime, so the last step
			// can overshoot the target color slightly.
			while(curTime < this.fadeTime) {
				yield return new WaitForEndOfFrame();
				
				spriteRenderer.color += colorChangeSpeed * Time.deltaTime;
				
				curTime += Time.deltaTime;
			}
		}
		
		private void CreateCounterInternal(float percent, bool isActive) {
			// The child is named by its index at creation, and CircleEffect receives the percent
			// as a clockwise angle in degrees.
			GameObject counterGO = new GameObject("_Counter_" + counterGOList.Count, typeof(SpriteRenderer), typeof(CircleEffect));
			counterGO.layer = this.gameObject.layer;
			counterGO.transform.parent = this.transform;
			counterGO.transform.localPosition = Vector3.zero;
			counterGO.transform.localScale = Vector3.one;
			
			SpriteRenderer spriteRenderer = counterGO.GetComponent<SpriteRenderer>();
			spriteRenderer.sprite = this.counterSprite;
			spriteRenderer.sortingLayerName = "UI";
			
			spriteRenderer.color = isActive ? this.activateColor : this.deactivateColor;
			spriteRenderer.material = this.counterMaterial;
			
			CircleEffect circleEffect = counterGO.GetComponent<CircleEffect>();
			circleEffect.theta = percent * 360f;
			
			this.counterGOList.Add(counterGO);
		}
		
		public void RemoveCounter() {
			if(activateCounterGO != null) {
				// Destroy is deferred to the end of the frame, so the object is still present in
				// the list when it is removed by reference just after.
				Destroy(activateCounterGO);
				counterGOList.Remove(activateCounterGO);
				// The new top counter blends back to the activate color, and the pointer is given
				// a speed toward that counter's percent.
				StartCoroutine("ActivateCounterColor", counterGOList.Count - 1);
				
				this.pointerSpeed = (this.GetPercent() - this.pointerPercent) / this.fadeTime;
			}
		}
		
		IEnumerator ActivateCounterColor(int index) {
			SpriteRenderer spriteRenderer = this.counterGOList[index].GetComponent<SpriteRenderer>();
			Color deltaColor = this.activateColor - spriteRenderer.color;
			deltaColor.a = 0f;
			Color colorChangeSpeed = deltaColor / this.fadeTime;
			float curTime = 0f;
			while(curTime < this.fadeTime) {
				yield return new WaitForEndOfFrame();
				
				spriteRenderer.color += colorChangeSpeed * Time.deltaTime;
				
				curTime += Time.deltaTime;
			}
		}
		
		void Update() {
			this.UpdateSortingOrder();
			this.UpdateColor();
			
			if(this.counterGOList.Count > 0) {
				float percent = this.ClockwiseAngleToPercent(this.activateCounterGO.GetComponent<CircleEffect>().theta);
				
				// Snaps when idle; otherwise steps toward the target and zeroes the speed once it
				// passes, and the next frame then snaps exactly onto the target.
				if(this.pointerSpeed == 0f) {
					this.pointerPercent = percent;
				}
				else if(this.pointerSpeed > 0f) {
					this.pointerPercent += this.pointerSpeed * Time.deltaTime;
					if(this.pointerPercent >= percent) {
						this.pointerSpeed = 0f;
					}
				}
				else if(this.pointerSpeed < 0f) {
					this.pointerPercent += this.pointerSpeed * Time.deltaTime;
					if(this.pointerPercent <= percent) {
						this.pointerSpeed = 0f;
					}
				}
			}
		}
		
		/// <summary>
		/// The pointer sits one above this object, and counters sit just below it: with order 10
		/// and three counters they get 7, 8 and 9.
		/// </summary>
		private void UpdateSortingOrder() {
			int arrowOrder = this.GetComponent<SpriteRenderer>().sortingOrder;
			SpriteRenderer pointerSR = this.pointerGO.GetComponent<SpriteRenderer>();
			pointerSR.sortingOrder = arrowOrder + 1;
			
			for(int i = 0; i < this.counterGOList.Count; i++) {
				GameObject counterGO = this.counterGOList[i];
				SpriteRenderer counterSR = counterGO.GetComponent<SpriteRenderer>();
				counterSR.sortingOrder = arrowOrder - this.counterGOList.Count + i;
			}
		}
		
		private void UpdateColor() {
			// Alpha moves by deltaAlpha and is clamped to 0–1; once a hide is under way and alpha
			// reaches 0, the whole effect object is destroyed.
			this.alpha = Mathf.Clamp01(this.alpha + deltaAlpha * Time.deltaTime);
			
			if(this.isDestroying && this.alpha == 0) {
				Destroy(this.gameObject);
				return;
			}
			
			int arrowOrder = this.GetComponent<SpriteRenderer>().sortingOrder;
			Color pointerColor = this.pointerColor;
			pointerColor.a = this.alpha;
			SpriteRenderer pointerSR = this.pointerGO.GetComponent<SpriteRenderer>();
			pointerSR.color = pointerColor;
			
			for(int i = 0; i < this.counterGOList.Count; i++) {
				GameObject counterGO = this.counterGOList[i];
				bool isActive = i == this.counterGOList.Count - 1;
				SpriteRenderer counterSR = counterGO.GetComponent<SpriteRenderer>();
				// The counter's alpha comes from the active or deactive color's alpha times the
				// overall fade, and its RGB is left to the blend coroutines.
				float counterAlpha = (isActive ? this.activateColor : this.deactivateColor).a * this.alpha;
				Color counterColor = counterSR.color;
				counterColor.a = counterAlpha;
				counterSR.color = counterColor;
			}
			
			Color c = this.selfColor;
			c.a = this.alpha;
			this.GetComponent<SpriteRenderer>().color = c;
			this.arrowGO.GetComponent<SpriteRenderer>().color = c;
		}
		
		public void SetPercent(float percent) {
			// Needs at least one counter; the pointer follows this change in Update when
			// pointerSpeed is zero.
			this.activateCounterGO.GetComponent<CircleEffect>().theta = this.PercentToClockwiseAngle(percent);
		}
		
		public float GetPercent() {
			// With no counters this returns 0.
			if(this.counterGOList.Count > 0) {
				return this.ClockwiseAngleToPercent(this.activateCounterGO.GetComponent<CircleEffect>().theta);
			}
			return 0f;
		}
		
		public void ShowEffect(float hideTime) {
			// The rate makes a full fade-in take hideTime seconds, e.g. 0.3 gives about 3.33 per
			// second.
			this.deltaAlpha = 1f / hideTime;
		}
		
		public void HideEffect(float hideTime) {
			// Marks the effect for destruction, which UpdateColor carries out when alpha reaches
			// zero.
			this.deltaAlpha = -1f / hideTime;
			this.isDestroying = true;
		}
		
		public int GetCounterCount() {
			return this.counterGOList.Count;
		}
		
		///////////////////////////////////////////////////////////////
		// Converts
		
		private float PercentToAngle(float percent) {
			// Two angle conventions are used: the clockwise angle is percent × 360, and the other
			// is 360 minus it, so 0.25 maps to 270 here and to 90 clockwise.
			return (1f - percent) * 360f;
		}
		
		private float PercentToClockwiseAngle(float percent) {
			return percent * 360f;
		}
		
		private float AngleToPercent(float angle) {
			return (360f - angle) / 360f;
		}
		
		private float ClockwiseAngleToPercent(float angle) {
			return angle / 360f;
		}
		
		private float AngleToClockwiseAngle(float angle) {
			return 360f - angle;
		}
		
		private float ClockwiseAngleToAngle(float angle) {
			return 360f - angle;
		}
	}
}

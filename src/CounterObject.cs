/*
 * Keeps a stack of counter phases for one object and keeps its on-screen counter effect in step
 * with them. Phases are found by name in prestoreData and pushed onto a list whose last entry is
 * the top phase, and each push or pop also adds or removes a counter on the current CounterEffect.
 * SyncPhase reads the animator or talk progress of a PlayMaker action, computes the top phase's
 * 0–1 percent, stores resume information and forwards the percent to the effect. Other members
 * spawn and fade the counter and arrow effects, look up periods in the prestored phases, keep
 * per-state waypoint progress, and pass gray-intensity changes to child SceneObjects.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;
using Clock.Actions;

namespace Clock {
	[AddComponentMenu("Sctipts/Object/Counter Object")]
	[RequireComponent(typeof(PlayMakerFSM))]
	public class CounterObject : MonoBehaviour {
		/// <summary>
		/// When set, its Animator and child SceneObjects are used instead of this object's own.
		/// </summary>
		public GameObject calculateTarget;
		public string fsmName;
		public CounterPhase[] prestoreData;
		private List<CounterPhase> _phases;
		public List<CounterPhase> phases {
			get {
				if(this._phases == null) {
					this._phases = new List<CounterPhase>();
				}
				return this._phases;
			}
		}
		
		public CounterPhase topPhase {
			get {
				if(this.phases.Count > 0) {
					return this.phases[this.phases.Count - 1];
				}
				return null;
			}
		}
		
		/// <summary>
		/// Index into prestoreData of the phase that Start pushes; -1 means none.
		/// </summary>
		public int defaultPhaseIndex = -1;
		
		public bool isPlayLocked;
		public bool isRewindLocked;
		/// <summary>
		/// The dirty flags let canPlay and canRewind return true whatever the percent or lock;
		/// SyncPhase clears both.
		/// </summary>
		public bool isPhaseDirtyPlay { get; set; }
		public bool isPhaseDirtyRewind { get; set; }
		public bool canPlay {
			get {
				if(this.topPhase != null) {
					// Grouped as (percent < 1 and not locked) or dirty, e.g. percent 1 with dirty
					// set still returns true.
					return (this.topPhase.percent < 1 && !this.isPlayLocked || this.isPhaseDirtyPlay);
				}
				return false;
			}
		}
		public bool canRewind {
			get {
				if(this.topPhase != null) {
					return (this.topPhase.percent > 0 && !this.isRewindLocked || this.isPhaseDirtyRewind);
				}
				return false;
			}
		}
		
		public Vector3 effectOffset;
		public Transform effectCenter;
		public float effectScale = 1f;
		public GameObject recoverTarget {
			get {
				return this.effectCenter == null ? this.gameObject : this.effectCenter.gameObject;
			}
		}
		public Vector3 recoverCenter {
			get {
				return this.effectCenter == null ? this.transform.position : this.effectCenter.position;
			}
		}
		public GameObject effectPrefab;
		public GameObject currentEffectGO { get; set; }
		public GameObject currentArrowGO { get; set; }
		public GameObject arrowPrefab {
			get {
				// Loaded from Resources on every access.
				return Resources.Load<GameObject>("Prefabs/_ArrowEffect");
			}
		}
		
		/// <summary>
		/// SceneObjects excluded from the gray-intensity changes.
		/// </summary>
		public List<SceneObject> outerList = new List<SceneObject>();
		
		public List<NPCAnimMotionStorage> npcAnimMotionStorage = new List<NPCAnimMotionStorage>();
		public NPCTalkStorage npcTalkStorage;
		
		///////////////////////////////////////////////////////////////
		// Lifecycle
		void Start() {
			// Pushes the default phase only when the stack is still empty and the index falls
			// inside prestoreData.
			if(this.phases.Count == 0 && defaultPhaseIndex >= 0 && defaultPhaseIndex < this.prestoreData.Length) {
				this.AddPhase(this.prestoreData[defaultPhaseIndex].name);
			}
		}
		
		void Update() {
		}
		
		/// <summary>
		/// Finds which state of the top phase the action belongs to, either by forward, reverse or
		/// recover state name for an anim motion or by talk content for a talk, and turns its
		/// progress into the phase percent.
		/// </summary>
		public virtual void SyncPhase(FsmStateAction action) {
			if(this.topPhase == null || action == null) {
				return;
			}
			
			Animator animator = this.GetComponent<Animator>();
			if(this.calculateTarget != null) {
				animator = this.calculateTarget.GetComponent<Animator>();
			}
			
			int curentStateIndex = -1;
			NPCAnimMotion npcAnimMotion = action as NPCAnimMotion;
			NPCTalk npcTalk = action as NPCTalk;
			for(int iState = 0; iState < this.topPhase.stateNames.Length; iState++) {
				if(npcAnimMotion != null) {
					if(npcAnimMotion.State.Name == this.topPhase.stateNames[iState] || action.State.Name == this.topPhase.reverseStateNames[iState] || npcAnimMotion.State.Name == this.topPhase.recoverStateNames[iState]) {
						curentStateIndex = iState;
						break;
					}
				}
				
				if(npcTalk != null && npcTalk.talkContent.Value == this.topPhase.talkContent[iState]) {
					curentStateIndex = iState;
					break;
				}
			}
			// An action that matches no state of the top phase leaves the percent unchanged but
			// still clears the dirty flags.
			if(curentStateIndex == -1) {
				this.isPhaseDirtyPlay = false;
				this.isPhaseDirtyRewind = false;
				return;
			}
			
			AnimatorStateInfo currentStateInfo = animator.GetCurrentAnimatorStateInfo(this.topPhase.animatorLayerIndexs[curentStateIndex]);
			AnimatorStateInfo nextStateInfo = animator.GetNextAnimatorStateInfo(this.topPhase.animatorLayerIndexs[curentStateIndex]);
			
			AnimatorStateInfo stateInfo = currentStateInfo;
			// While the animator is moving into the expected state, the incoming state's info is
			// used so the percent follows it.
			if(nextStateInfo.IsName(this.topPhase.animatorStateNames[curentStateIndex])) {
				stateInfo = nextStateInfo;
			}
			
			// Earlier states count in full: with periods 2, 3 and 5 (total 10) and state 2 at
			// normalized time 0.4, the result is 0.5 + 0.5 × 0.4 = 0.7.
			float passedPercentPeriod = 0f;
			for(int i = 0; i < curentStateIndex; i++) {
				passedPercentPeriod += this.topPhase.statePeriods[i];
			}
			float phasePercent = passedPercentPeriod / this.topPhase.totalPeriod;
			
			float statePercent = this.topPhase.statePeriods[curentStateIndex] / this.topPhase.totalPeriod;
			
			// The Origin and Distance cases read npcAnimMotion, and the Talk case reads npcTalk,
			// so each state type must come from the matching action.
			switch(this.topPhase.stateTypes[curentStateIndex]) {
				case CounterPhase.StateType.Origin:
					float normalizedTime = Mathf.Clamp01(stateInfo.normalizedTime);
					// A negative speed plays the clip backward, so the progress is the remaining
					// part of the normalized time.
					if(npcAnimMotion.speed.Value < 0) {
						statePercent *= 1f - normalizedTime;
					}
					else {
						statePercent *= normalizedTime;
					}
					break;
				case CounterPhase.StateType.Distance:
					float distance = 0f;
					// Total path length is the sum of the straight segments between consecutive
					// waypoints.
					for(int i = 1; i < npcAnimMotion.wayPoints.Length; i++) {
						distance += Vector3.Distance(npcAnimMotion.wayPoints[i].Value.transform.position, npcAnimMotion.wayPoints[i - 1].Value.transform.position);
					}
					
					float mDistance = 0f;
					int wayPointIndex = this.FindWayPointIndex(npcAnimMotion.GetWayName());
					// For straight paths the progress is the completed segments plus the distance
					// from the last reached waypoint to this object; for Bezier paths it is the
					// stored Bezier fraction times the total length.
					if(!npcAnimMotion.isBezierWayPoints) {
						for(int i = 0; i < wayPointIndex; i ++) {
							mDistance += Vector3.Distance(npcAnimMotion.wayPoints[i].Value.transform.position, npcAnimMotion.wayPoints[i + 1].Value.transform.position);
						}
						mDistance += Vector3.Distance(npcAnimMotion.wayPoints[wayPointIndex].Value.transform.position, this.transform.position);
					}
					else {
						float bezierPercent = this.FindBezierPercent(npcAnimMotion.GetWayName());
						mDistance = bezierPercent * distance;
					}
					
					statePercent *= mDistance / distance;
					break;
				case CounterPhase.StateType.Talk:
				  	statePercent *= npcTalk.curTime/npcTalk.totalTime;
					
					break;
			}
			
			this.topPhase.percent = Mathf.Clamp01(phasePercent + statePercent);
			
			// Stores the state hash and time to resume from, taken from the anim motion if present
			// and otherwise from the talk.
			if(npcAnimMotion != null) {
				this.topPhase.lastStateNameHash = Animator.StringToHash(npcAnimMotion.stateName.Value);
				this.topPhase.lastNormalizedTime = npcAnimMotion.storeFixedNormalizedTime.Value;
			}
			else {
				this.topPhase.lastStateNameHash = Animator.StringToHash(npcTalk.talkStateName.Value);
				this.topPhase.lastNormalizedTime = npcTalk.curTime/npcTalk.totalTime;
			}
			
			if(this.currentEffectGO != null) {
				CounterEffect effect = this.currentEffectGO.GetComponent<CounterEffect>();
				effect.SetPercent(this.topPhase.percent);
			}
			this.isPhaseDirtyPlay = false;
			this.isPhaseDirtyRewind = false;
		}
		
		public bool IsPhaseInStack(string phaseName) {
			foreach(CounterPhase phase in this.phases) {
				if(phase.name == phaseName) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Duplicate names and names missing from prestoreData are ignored; a new phase adds a
		/// counter at zero and resumes from the start of its first state.
		/// </summary>
		public void AddPhase(string phaseName) {
			if(IsPhaseInStack(phaseName)) {
				return;
			}
			else {
				CounterPhase p = this.FindPrestorePhase(phaseName);
				if(p == null) {
					return;
				}
				this.phases.Add(p);
				
				if(this.currentEffectGO != null) {
					CounterEffect effect = this.currentEffectGO.GetComponent<CounterEffect>();
					effect.AddCounter(0f);
				}
				// A talk-first phase resumes by its talk state name, and any other phase by its
				// first animator state name.
				if(this.topPhase.stateTypes[0] == CounterPhase.StateType.Talk)
				{
					this.topPhase.lastStateNameHash = Animator.StringToHash(this.topPhase.talkStateNames[0]);
				}
				else
				{
					this.topPhase.lastStateNameHash = Animator.StringToHash(this.topPhase.animatorStateNames[0]);
				}
				
				this.topPhase.lastNormalizedTime = 0f;
			}
		}
		
		public void RemovePhase() {
			// The bottom phase is never removed, so the stack keeps at least one entry once it has
			// one.
			if(this.phases.Count > 1) {
				this.phases.RemoveAt(this.phases.Count - 1);
			
				if(this.currentEffectGO != null) {
					CounterEffect effect = this.currentEffectGO.GetComponent<CounterEffect>();
					effect.RemoveCounter();
				}
			}
		}
		
		/// <summary>
		/// Destroys the effect at once, with no fade.
		/// </summary>
		public void ClearPhase() {
			this.phases.Clear();
			if(this.currentEffectGO != null) {
				Destroy(this.currentEffectGO);
				this.currentEffectGO = null;
			}
		}
		
		public void CreateArrowEffect() {
			// Only one arrow exists at a time; SyncPosition keeps it at the effect center plus the
			// offset.
			if(this.arrowPrefab != null && this.currentArrowGO == null) {
				this.currentArrowGO = Instantiate(this.arrowPrefab);
				
				this.currentArrowGO.name = this.gameObject.name + "'s Arrow Effect";
				this.currentArrowGO.transform.position = this.transform.position + this.effectOffset;
				this.currentArrowGO.transform.localRotation = Quaternion.identity;
				this.currentArrowGO.transform.localScale = Vector3.one * this.effectScale;
				this.currentArrowGO.GetComponent<SyncPosition>().target = this.effectCenter == null ? this.transform : this.effectCenter;
				this.currentArrowGO.GetComponent<SyncPosition>().offset = this.effectOffset;
			}
		}
		
		public void DestroyArrowEffect() {
			if(this.currentArrowGO != null) {
				DestroyObject(this.currentArrowGO);
			}
		}
		
		public void CreateCounterEffect(float showTime = 0.3f) {
			// Builds the effect with one counter per phase at that phase's percent, the top one
			// active, and then fades it in over showTime.
			if(this.effectPrefab != null && this.currentEffectGO == null) {
				this.currentEffectGO = Instantiate(this.effectPrefab);
				
				this.currentEffectGO.transform.position = this.transform.position + this.effectOffset;
				this.currentEffectGO.transform.localRotation = Quaternion.identity;
				this.currentEffectGO.transform.localScale = Vector3.one * this.effectScale;
				
				float[] arrayPercent = new float[this.phases.Count];
				for(int i = 0; i < arrayPercent.Length; i++) {
					arrayPercent[i] = this.phases[i].percent;
				}
				this.currentEffectGO.GetComponent<CounterEffect>().Init(arrayPercent);
				this.currentEffectGO.GetComponent<SyncPosition>().target = this.effectCenter == null ? this.transform : this.effectCenter;
				this.currentEffectGO.GetComponent<SyncPosition>().offset = this.effectOffset;
				this.currentEffectGO.GetComponent<CounterEffect>().ShowEffect(showTime);
			}
		}
		
		public void DestroyCounterEffect(float hideTime = 0.3f) {
			if(this.currentEffectGO != null) {
				// Only starts the fade; the effect destroys itself at zero alpha, after which
				// Unity's null comparison lets a new one be created.
				this.currentEffectGO.GetComponent<CounterEffect>().HideEffect(hideTime);
			}
		}
		
		/// <summary>
		/// Returns Clone() of the first phase with this name, initialised with this object and
		/// fsmName if not yet initialised, or null if none matches.
		/// </summary>
		public CounterPhase FindPrestorePhase(string name) {
			CounterPhase counterPhase = null;
			foreach(CounterPhase p in this.prestoreData) {
				if(p.name == name) {
					counterPhase = p.Clone() as CounterPhase;
					break;
				}
			}
			
			if(counterPhase != null && !counterPhase.isInitialized) {
				counterPhase.Init(this.gameObject, this.fsmName);
			}
			
			return counterPhase;
		}
		
		/// <summary>
		/// On a miss this adds a new storage entry for the state and returns its default index.
		/// </summary>
		public int FindWayPointIndex(string stateName) {
			foreach(NPCAnimMotionStorage storage in this.npcAnimMotionStorage) {
				if(storage.stateName == stateName) {
					return storage.wayPointIndex;
				}
			}
			
			NPCAnimMotionStorage newStorage = new NPCAnimMotionStorage();
			newStorage.stateName = stateName;
			this.npcAnimMotionStorage.Add(newStorage);
			return newStorage.wayPointIndex;
		}
		
		public float FindBezierPercent(string stateName) {
			foreach(NPCAnimMotionStorage storage in this.npcAnimMotionStorage) {
				if(storage.stateName == stateName) {
					return storage.bezierPercent;
				}
			}
			
			NPCAnimMotionStorage newStorage = new NPCAnimMotionStorage();
			newStorage.stateName = stateName;
			this.npcAnimMotionStorage.Add(newStorage);
			return newStorage.bezierPercent;
		}
		
		/// <summary>
		/// Updates only an existing entry; FindWayPointIndex or FindBezierPercent creates one.
		/// </summary>
		public void SetWayPointIndex(string stateName, int wayPointIndex) {
			for(int i = 0; i < this.npcAnimMotionStorage.Count; i++) {
				NPCAnimMotionStorage storage = this.npcAnimMotionStorage[i];
				if(storage.stateName == stateName) {
					storage.wayPointIndex = wayPointIndex;
					return;
				}
			}
		}
		
		public void SetBezierPercent(string stateName, float bezierPercent) {
			for(int i = 0; i < this.npcAnimMotionStorage.Count; i++) {
				NPCAnimMotionStorage storage = this.npcAnimMotionStorage[i];
				if(storage.stateName == stateName) {
					storage.bezierPercent = bezierPercent;
					return;
				}
			}
		}
		
		/// <summary>
		/// Matches the first phase in prestoreData whose forward, reverse or recover name equals
		/// stateName.
		/// </summary>
		public float GetStatePeriod(string stateName) {
			foreach(CounterPhase phase in this.prestoreData) {
				for(int i = 0; i < phase.stateNames.Length; i++) {
					
					if(phase.stateNames[i] == stateName || phase.reverseStateNames[i] == stateName || phase.recoverStateNames[i] == stateName) {
						return phase.statePeriods[i];
					}
				}
			}
			return 0f;
		}
		
		/// <summary>
		/// Sums the periods before the match within its phase, e.g. periods 2, 3 and 5 give 5 for
		/// the third state.
		/// </summary>
		public float GetPreviousStatePeriod(string stateName) {
			foreach(CounterPhase phase in this.prestoreData) {
				float previous = 0f;
				for(int i = 0; i < phase.stateNames.Length; i++) {
					
					if(phase.stateNames[i] == stateName || phase.reverseStateNames[i] == stateName || phase.recoverStateNames[i] == stateName) {
						return previous;
					}
					
					previous += phase.statePeriods[i];
				}
			}
			return 0f;
		}
		
		/// <summary>
		/// Returns the total period of the phase that contains the state, or 0 if none does.
		/// </summary>
		public float GetPhasePeriodWithStateName(string stateName) {
			foreach(CounterPhase phase in this.prestoreData) {
				for(int i = 0; i < phase.stateNames.Length; i++) {
					
					if(phase.stateNames[i] == stateName || phase.reverseStateNames[i] == stateName || phase.recoverStateNames[i] == stateName) {
						return phase.totalPeriod;
					}
				}
			}
			return 0f;
		}
		
		public float GetPhasePeriod(string phaseName) {
			foreach(CounterPhase phase in this.prestoreData) {
				if(phase.name == phaseName) {
					return phase.totalPeriod;
				}
			}
			return 0f;
		}
		
		/// <summary>
		/// Returns an empty string when no phase contains the state.
		/// </summary>
		public string GetPhaseName(string stateName) {
			foreach(CounterPhase phase in this.prestoreData) {
				for(int i = 0; i < phase.stateNames.Length; i++) {
					
					if(phase.stateNames[i] == stateName || phase.reverseStateNames[i] == stateName || phase.recoverStateNames[i] == stateName) {
						return phase.name;
					}
				}
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Uses calculateTarget's children instead when it is set, and skips any object in
		/// outerList.
		/// </summary>
		public void LinearChangeGrayIntensityTo(float intensity, float changeSpeed) {
			SceneObject[] sos = this.GetComponentsInChildren<SceneObject>();
			if(this.calculateTarget) {
				sos = this.calculateTarget.GetComponentsInChildren<SceneObject>();
			}
			foreach(SceneObject so in sos) {
				if(this.outerList.Contains(so)) {
					continue;
				}
				so.LinearChangeGrayIntensityTo(intensity, changeSpeed);
			}
		}
		
		/// <summary>
		/// Same selection as the linear version, but the intensity is set at once.
		/// </summary>
		public void InstantChangeGrayIntensityTo(float intensity) {
			SceneObject[] sos = this.GetComponentsInChildren<SceneObject>();
			if(this.calculateTarget) {
				sos = this.calculateTarget.GetComponentsInChildren<SceneObject>();
			}
			foreach(SceneObject so in sos) {
				if(this.outerList.Contains(so)) {
					continue;
				}
				so.InstantChangeGrayIntensityTo(intensity);
			}
		}
	}
}

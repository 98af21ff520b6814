/*
 * Spawns copies of particlePrefab at a steady rate from a running coroutine, and hands each
 * spawned EnergyParticleObject its two endpoints and motion settings. The give effect sends
 * particles from this object to target, and the absorb effect sends them from target back to this
 * object. Only one effect runs at a time, because starting either one stops whatever coroutines
 * are running on this component. StopEffect ends spawning without touching particles already in
 * flight.
 */
using UnityEngine;
using System.Collections;

namespace Clock
{
	[AddComponentMenu("Scripts/Object/Energy Particle Emitter")]
	public class EnergyParticleEmitter : MonoBehaviour 
	{
		/// <summary>
		/// Seconds between spawns, the inverse of rate. A rate of 10 gives 0.1 s; a rate of 0 gives
		/// infinity, so the spawn check never passes and nothing spawns.
		/// </summary>
		public float period
		{
			get
			{
				if (this.rate == 0)
				{
					return Mathf.Infinity;
				}
				else
				{
					return 1 / this.rate;
				}
			}
		}

		public GameObject target;
		public GameObject particlePrefab;
		public float rate = 10;

		public float objectPeriod = 1.0f;
		public float objectBezierDistance = 2.0f;
		public float objectFadeDistance = 1.0f;

		public void PlayGiveEffect()
		{
			if (target == null)
			{
				Debug.LogWarning(name + "'s EnergyParticle dosen't have target.");
				return;
			}

			if (this.isPlaying)
			{
				this.StopEffect();
			}

			this.isPlaying = true;
			StartCoroutine("PlayingGiveEffect");
		}
		
		private bool isPlaying = false;
		
		private IEnumerator PlayingGiveEffect()
		{
			float periodTimeCount = 0.0f;

			while(true)
			{
				// At most one particle spawns per frame, and the counter resets to zero instead of
				// subtracting the period, so leftover time is dropped. With a period of 0.1 and
				// frames of 0.016 s, spawns land every 7 frames (about 0.112 s), and a rate above
				// the frame rate yields one per frame.
				if (periodTimeCount >= this.period)
				{
					periodTimeCount = 0.0f;
					
					if (particlePrefab != null)
					{
						GameObject newParticle = Instantiate(particlePrefab);
						newParticle.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
						
						EnergyParticleObject particleObject = newParticle.GetComponent<EnergyParticleObject>();
						
						if (particleObject != null)
						{
							particleObject.startTarget = this.gameObject;
							particleObject.endTarget = target;

							particleObject.period = this.objectPeriod;
							particleObject.maxBezierDistance = this.objectBezierDistance;
							particleObject.fadeDistance = this.objectFadeDistance;
						}
					}
				}
		
				yield return new WaitForEndOfFrame();
				periodTimeCount += Time.deltaTime;
			}
		}

		public void PlayAbsorbEffect()
		{
			if (target == null)
			{
				Debug.LogWarning(name + "'s EnergyParticle dosen't have target.");
				return;
			}
			
			if (this.isPlaying)
			{
				this.StopEffect();
			}
			
			this.isPlaying = true;
			StartCoroutine("PlayingAbsorbEffect");
		}
		
		private IEnumerator PlayingAbsorbEffect()
		{
			float periodTimeCount = 0.0f;
			
			while(true)
			{
				if (periodTimeCount >= this.period)
				{
					periodTimeCount = 0.0f;
					
					if (particlePrefab != null)
					{
						GameObject newParticle = Instantiate(particlePrefab);
						newParticle.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
						
						EnergyParticleObject particleObject = newParticle.GetComponent<EnergyParticleObject>();
						
						if (particleObject != null)
						{
							// The endpoints are swapped relative to the give effect, so particles
							// travel toward this object.
							particleObject.startTarget = target;
							particleObject.endTarget = this.gameObject;
							
							particleObject.period = this.objectPeriod;
							particleObject.maxBezierDistance = this.objectBezierDistance;
							particleObject.fadeDistance = this.objectFadeDistance;
						}
					}
				}
				
				yield return new WaitForEndOfFrame();
				periodTimeCount += Time.deltaTime;
			}
		}

		public void StopEffect()
		{
			StopAllCoroutines();
			this.isPlaying = false;
		}
	}
}

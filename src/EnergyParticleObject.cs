/*
 * Moves one particle system along a quadratic Bezier curve from startTarget to endTarget over
 * period seconds, fades it near the end, and then destroys it once its emitted particles have had
 * time to die out. The start point is fixed at Start, and the end point follows endTarget every
 * frame. The middle control point is placed at a random angle and at a random distance of up to
 * maxBezierDistance from the start.
 */
using UnityEngine;
using System.Collections;

namespace Clock
{
	[RequireComponent(typeof(ParticleSystem))]
	[AddComponentMenu("Scritps/Object/Energy Particle Object")]
	public class EnergyParticleObject : MonoBehaviour 
	{
		public GameObject startTarget;
		public GameObject endTarget;

		public float period = 0.5f;
		public float maxBezierDistance = 2.0f;
		public float fadeDistance = 1.0f;

		private Vector2 P0;
		private Vector2 P1;
		private Vector2 P2;
		private float t;

		private Color particleColor;

		void Start()
		{
			if (this.startTarget == null || this.endTarget == null)
			{
				Destroy(gameObject);
				return;
			}
			
			this.P0 = this.startTarget.transform.position;
			this.P2 = this.endTarget.transform.position;

			float randomBezierDistance = Random.Range(0, this.maxBezierDistance);
			float randomAnglePI = Random.Range(0, 2 * Mathf.PI);

			P1.x = P0.x + randomBezierDistance * Mathf.Cos(randomAnglePI);
			P1.y = P0.y + randomBezierDistance * Mathf.Sin(randomAnglePI);

			this.t = 0.0f;

			particleColor = this.GetComponent<ParticleSystem>().startColor;

			this.isDestorying = false;
		}
		
		void Update()
		{
			if (this.isDestorying)
				return;

			if (this.t >= 1.0f)
			{
				this.StartCoroutine("Destorying");
			}
			
			this.P2 = endTarget.transform.position;
			
			Vector2 P01 = (1 - this.t) * (1 - this.t) * this.P0 + 2 * this.t * (1 - this.t) * this.P1 + this.t * this.t * this.P2;
			
			this.transform.position = P01;
			
			float distance = (this.P2 - P01).magnitude;
			
			// Fading happens only in the second half of the path and inside fadeDistance. It
			// scales the alpha saved at Start, so the fade does not compound: a fadeDistance of 1
			// with 0.25 left gives a quarter of the original alpha.
			if (this.t > 0.5f && distance < this.fadeDistance)
			{
				ParticleSystem ps = this.GetComponent<ParticleSystem>();
				
				Color color = this.particleColor;
				color.a *= distance/fadeDistance;
				
				ps.startColor = color;
			}
			
			this.t += Time.deltaTime / this.period;
		}
		
		private bool isDestorying = false;

		/// <summary>
		/// The flag is set before the first yield, so the next Update returns early and the
		/// coroutine is not started again while it waits out startLifetime.
		/// </summary>
		private IEnumerator Destorying()
		{
			this.isDestorying = true;

			ParticleSystem particleSystem = this.GetComponent<ParticleSystem>();

			float waitTime = particleSystem.startLifetime;
			
			yield return new WaitForSeconds(waitTime);
			
			Destroy(gameObject);
		}
	}
}

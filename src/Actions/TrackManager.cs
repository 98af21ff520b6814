/*
 * Keeps a static, process-wide registry of recorded motion samples (position, rotation, 2D
 * velocity, angular velocity) per GameObject. Lists are created lazily by FindOrAddTrack and live
 * until the program ends.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Clock.Actions {
	public static class TrackManager {
		/// <summary>
		/// This is only the starting capacity of a new list; it grows past 200 samples as needed.
		/// </summary>
		const int defaultListSize = 200;
		static Dictionary <GameObject, List <TrackInfo>> recordedTracks = new Dictionary <GameObject, List <TrackInfo>>();

		public struct TrackInfo {
			public Vector3 position;
			public Quaternion rotation;

			public Vector2 velocity;
			public float angularVelocity;
		}

		public static List <TrackInfo> FindOrAddTrack(GameObject target) {
			List <TrackInfo> track = null;
			FindTrack(target, out track);
			if (track == null) {
				// No exist
				track = new List <TrackInfo>(defaultListSize);
				
				recordedTracks.Add(target, track);
			}

			return track;
		}

		/// <summary>
		/// When nothing is recorded it returns false, and track is set to null by TryGetValue.
		/// </summary>
		public static bool FindTrack(GameObject target, out List <TrackInfo> track) {
			return recordedTracks.TryGetValue(target, out track);
		}
	}
}

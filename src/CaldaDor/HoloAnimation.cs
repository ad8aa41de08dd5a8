using System.Collections.Generic;
using UnityEngine;

namespace CaldaDor
{
	// Plays a node's keyframes (web coordinates, t in ms) in a loop on this object, relative to the
	// first keyframe, so the object starts where the node is. Speed and pause are shared by all animations.
	public class HoloAnimation : MonoBehaviour
	{
		private static float timeScale = 1f;
		private static bool paused;

		private List<Float4> positions, rotations, scales;
		private float loopInSec, timeInSec;

		public static void changeAnimationTimeScaleBy(float delta)
		{
			timeScale = Mathf.Max(0f, timeScale + delta);
		}

		public static void setAnimationOnOff()
		{
			paused = !paused;
		}

		public void createAnimationFromNode(Node n, float durationInSec)
		{
			positions = sorted(n.animationKeyFrames.position);
			rotations = sorted(n.animationKeyFrames.rotation);
			scales = sorted(n.animationKeyFrames.scale);
			loopInSec = durationInSec > 0 ? durationInSec : Mathf.Max(lastT(positions), Mathf.Max(lastT(rotations), lastT(scales))) / 1000f;
			timeInSec = 0;
			apply();
		}

		public void Update()
		{
			if (paused) return;
			timeInSec += Time.deltaTime * timeScale;
			apply();
		}

		private void apply()
		{
			float ms = (loopInSec > 0 ? timeInSec % loopInSec : timeInSec) * 1000f;
			var p = sample(positions, ms);
			if (p != null) transform.localPosition = CoordSysConvMath.fromWebToUnityPos(p) - CoordSysConvMath.fromWebToUnityPos(positions[0]);
			var r = sample(rotations, ms);
			if (r != null) transform.localRotation = Quaternion.Inverse(toQuat(rotations[0])) * toQuat(r);
			var s = sample(scales, ms);
			if (s != null) transform.localScale = new Vector3(ratio(s.x, scales[0].x), ratio(s.y, scales[0].y), ratio(s.z, scales[0].z));
		}

		private static Quaternion toQuat(Float4 webRot)
		{
			// the conversion flips y of the value it gets, so it gets a copy
			return CoordSysConvMath.fromWebToUnityAnimQuat(new Float4(webRot.x, webRot.y, webRot.z, webRot.t));
		}

		private static float ratio(float v, float first)
		{
			return first == 0 ? v : v / first;
		}

		private static List<Float4> sorted(List<Float4> frames)
		{
			if (frames == null || frames.Count == 0) return null;
			var res = new List<Float4>(frames);
			res.Sort((a, b) => a.t.CompareTo(b.t));
			return res;
		}

		private static float lastT(List<Float4> frames)
		{
			return frames == null ? 0 : frames[frames.Count - 1].t;
		}

		// The keyframe value at time ms, linear between neighbours, held before the first and after the last.
		private static Float4 sample(List<Float4> frames, float ms)
		{
			if (frames == null) return null;
			if (ms <= frames[0].t) return frames[0];
			for (int i = 1; i < frames.Count; i++)
			{
				var a = frames[i - 1];
				var b = frames[i];
				if (ms <= b.t)
				{
					float f = b.t > a.t ? (ms - a.t) / (b.t - a.t) : 1f;
					return new Float4(Mathf.Lerp(a.x, b.x, f), Mathf.Lerp(a.y, b.y, f), Mathf.Lerp(a.z, b.z, f), ms);
				}
			}
			return frames[frames.Count - 1];
		}
	}
}

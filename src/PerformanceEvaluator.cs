/*
 * Times one round of work at a time with one stopwatch. Start clears the events and resets the
 * timer, AddEvent stamps named milestones, and Stop records the end. Print logs the round time, a
 * smoothed average, fps and the gap between consecutive events. Disable turns every call into a
 * no-op.
 */
using System.Collections.Generic;
using UnityEngine;

using RenraVo.SimpleUi.Util;
using System.Diagnostics;


/// <summary>
/// Performance evaluation singleton
/// </summary>
public class PerformanceEvaluator {

	static PerformanceEvaluator instance = null;

	double avg = 0.0;
	long roundCounter = 0; 

	Stopwatch sw = new Stopwatch ();

	bool enabled = true;
	List<Pair<long,string>> eventList = new List<Pair<long, string>>();

		
	public PerformanceEvaluator() {
	}


	public static PerformanceEvaluator GetSharedInstance() {
		if (instance == null) {
			instance = new PerformanceEvaluator();
		}
		return instance;
	}

	public void Enable () {
		enabled = true;
	}

	public void Disable () {
		enabled = false;
	}

	public void Start() {
		if (enabled) {
			sw.Stop ();
			eventList.Clear ();
			sw.Reset ();
			sw.Start ();
			AddEvent ("start()");
			roundCounter++;
		}
	}

	public void Restart() {
		if (enabled) {
			Stop ();
			Start ();
		}
	}

	public void Stop() {
		if (enabled) {
			AddEvent ("stop()");
			sw.Stop ();
		}
	}
		
	public void Print() {

		if (enabled) {
			long ms=sw.ElapsedMilliseconds;
			// The first five rounds weight new samples at 0.4 so the average settles quickly, and
			// later rounds weight them at 0.1. With avg 100 and ms 50, the result is 80 early and
			// 95 later.
			if (roundCounter <= 5) {
				if (avg < 0.01) {
					avg = ms;
				} else {
					avg = 0.6 * avg + 0.4 * ms;
				}
			} else {
				avg=0.9*avg+0.1*ms;
			}

			long lastMs=0;
			bool first=true;

			string log="Round Time: " + ms + " ms (avg: " + (long)avg + "), fps: " + 1000/System.Math.Max(1,ms) + " (avg: " + (long)(1000/avg) + ") ";

			foreach(Pair<long,string> p in eventList) {
				if (first) {
					log += "[" + p.second + "]";
					first = false;
				} else {
					long d = p.first - lastMs;
					if (ms < 0.01) {
						log += " " + d + " ms [" + p.second + "]";
					} else {
						// Each gap is shown as a share of the whole round, so 30 ms of 120 ms
						// gives 25%.
						long percent = d*100 / ms;
						log += " " + d + " ms (" + percent + "% ) [" + p.second + "]";
					}
				}
				lastMs = p.first;
			}

			UnityEngine.Debug.Log(log);
		}

	}

	public void AddEvent(string name) {
		// Events added while the stopwatch is stopped are dropped.
		if (enabled && sw.IsRunning) {
			long ms = sw.ElapsedMilliseconds;
			eventList.Add(new Pair<long, string>(ms, name));
		}
	}
		


}

/*
 * Extension methods that place the measurement lines and walls from a slide's measurementTools
 * under the slide's object. Each show method does nothing when the tools or the list is null or
 * empty; otherwise it builds one object per entry and adds it as a child. Both builder methods log
 * a warning and return null.
 */
using UnityEngine;
using CaldaDor;
using CaldaDor.DataModel;

public static class MeasurementExtensions {

	public static void showAllMeasurementLines (this Slide slide, GameObject slideObj) {
		var tools = slide.measurementTools;

		if (tools != null && !tools.lines.isNullOrEmpty()) {
			foreach (var line in tools.lines) {
				var lineObj = line.createGameObjectForLine ();
				slideObj.aEx_addChild (lineObj);
			}
		}
	}

	static GameObject createGameObjectForLine (this Line slide) {
		Debug.LogWarning ("TODO");
		return null;
	}

	public static void showAllMeasurementWalls (this Slide slide, GameObject slideObj) {
		var tools = slide.measurementTools;
		if (tools != null && !tools.walls.isNullOrEmpty()) {
			foreach (var line in tools.walls) {
				var lineObj = line.createGameObjectForWall ();
				slideObj.aEx_addChild (lineObj);
			}
		}
	}

	static GameObject createGameObjectForWall (this Wall slide) {
		Debug.LogWarning ("TODO");
		return null;
	}
}

/*
 * Declares the named options that the tween code chooses among: how duplicate properties and
 * logging are handled, what a tween faces and how it loops, shakes, smooths and follows paths, its
 * run state, and which update loop drives it.
 */
using System;

public enum GoDuplicatePropertyRuleType {
	None,
	RemoveRunningProperty,
	DontAddCurrentProperty
}

public enum GoLogLevel {
	None,
	Info,
	Warn,
	Error
}

public enum GoLookAtType {
	None,
	NextPathNode,
	TargetTransform
}

public enum GoLoopType {
	RestartFromBeginning,
	PingPong
}

/// <summary>
/// Flags, so shake values combine bitwise; each is its own power of two, so Position | Scale is 3
/// and Position | Eulers is 5.
/// </summary>
[Flags]
public enum GoShakeType {
	Position = 1,
	Scale = 2,
	Eulers = 4
}

public enum GoSmoothingType {
	Lerp,
	Slerp
}

public enum GoSplineType {
	StraightLine,
	QuadraticBezier,
	CubicBezier,
	CatmullRom
}

public enum GoTweenState {
	Running,
	Paused,
	Complete,
	Destroyed
}

public enum GoUpdateType {
	Update,
	LateUpdate,
	FixedUpdate,
	TimeScaleIndependentUpdate
}

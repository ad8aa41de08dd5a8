/*
 * Schedules an Action to run later on a Unity object, in one of two ways. The GameObject path
 * attaches a PrivateMonoCommand component, which counts time in its Update. The MonoBehaviour path
 * starts a coroutine. The Component overload forwards to the GameObject overload with a debug tag
 * built from the component. The coroutine path turns its optional frame-count and duration limits
 * into a repetition count, a rate and a time-guarded wrapper before starting delayedAction.
 */
using System;
using System.Collections;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using Object=UnityEngine.Object;

public static class MonoCommandFactory {
    public static bool execOnNextUpdate( this Component self,
        Action command, int repetitions = 1, int repPerSec = 1, float waitSeconds = 0f ) {

        return execOnNextUpdate( self.gameObject, command, repetitions, repPerSec, waitSeconds, "Mono:" + self );

    }
    public static bool execOnNextUpdate( this GameObject self,
        Action command, int repetitions = 1, int repPerSec = 1, float waitSeconds = 0f,
        string debugTag=null, int delaySteps = 0, float waitForSeconds = 0f ) {

        // waitForSeconds is another name for waitSeconds.
        waitSeconds += waitForSeconds;
        if (command == null) {
            throw new Exception( "Passed command was null" );
        }
        // Each delay step waits one more update.
        if (delaySteps > 0) {
            // Recursion peels off one step per update: with delaySteps 2, two one-shot commands
            // are nested before the real command is attached. The inner call passes waitSeconds
            // already summed and leaves waitForSeconds at 0, so it is added only once.
            return execOnNextUpdate( self, () => execOnNextUpdate( self, command, repetitions, repPerSec, waitSeconds, debugTag, delaySteps - 1 ), 1, 1, 0f, debugTag );
        }

        if (RenraVo.SimpleUi.Util.SystemHelper.isExecutingScriptInEditMode(true)) {
            // In edit mode nothing is attached and the caller gets false.
            return false;
        }

        var mono = self.AddComponent<RenraVo.SimpleUi.Commands.PrivateMonoCommand>();
        mono.debugTag = debugTag;
        return mono.setCommand( command, repetitions, repPerSec, waitSeconds );
    }

    public static Coroutine execOnNextFrame( this MonoBehaviour self, Action command,
        int repetitions = 1, float repPerSec = 1, float delayInSecBeforeFirstExecution = 0f, int maxFrameCount = -1, float waitDurInSByFrameCount = -1, float maxDurationInS = -1 ) {

        if (self == null) {
            Log.e( "Passed monoBeh. was null", null );
            return null;
        }
        if (command == null) {
            Log.e( "Passed action was null", null );
            return null;
        }
        // When given: the command runs on at most maxFrameCount frames, waitDurInSByFrameCount
        // seconds apart, and not after maxDurationInS seconds.
        if (maxFrameCount >= 0) repetitions = maxFrameCount;
        // The spacing is stated in seconds and turned into a rate, e.g. 0.5 s gives repPerSec 2.
        if (waitDurInSByFrameCount > 0) repPerSec = 1f / waitDurInSByFrameCount;
        if (maxDurationInS >= 0) {
            // With Time.time 10, delay 1 and maxDurationInS 3, end is 14. Later iterations still
            // wait, but skip the command.
            var end = Time.time + delayInSecBeforeFirstExecution + maxDurationInS;
            var inTime = command;
            command = () => { if (Time.time <= end) inTime(); };
        }
        return self.StartCoroutine( delayedAction( command, repetitions, repPerSec, delayInSecBeforeFirstExecution ) );

    }

    private static IEnumerator delayedAction( Action command, int repetitions, float repPerSec,
        float delayInSecBeforeFirstExec ) {

        if (delayInSecBeforeFirstExec > 0) {
            yield return new WaitForSeconds( delayInSecBeforeFirstExec );
        } else {
            // Without a delay, the first run still waits for the end of the current frame.
            yield return new WaitForEndOfFrame();
        }

        // One WaitForSeconds object serves every interval, e.g. repPerSec 4 waits 0.25 s between
        // runs.
        var waitTask = new WaitForSeconds( 1f / repPerSec );
        // Negative repetitions loop until the coroutine is stopped. Zero never runs the command.
        for (var i = 0; repetitions < 0 || i < repetitions; i++) {
            command();
            yield return waitTask;
        }

        yield return null;
    }
}

/*
 * Component attached by MonoCommandFactory.execOnNextUpdate that runs a command from Update on a
 * timer. It calls aEx_RemoveFromParent after the last repetition. Stack traces captured in the
 * constructor and in setCommand are wrapped around any exception the command throws. That
 * exception is logged, not rethrown.
 */
using System;
using System.Diagnostics;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RenraVo.SimpleUi.Commands {
    [Obsolete( "Use the MonoCommandFactory instead of using this MonoBehaviour directly!" )]
    class PrivateMonoCommand : MonoBehaviour {
        private Action command;
        public int repetitions = 1;
        public float updateRateInSeconds = 1.0f;
        private bool firstTime = true;

        public float delayInSecBeforeFirstExecution = 0.0f;
        private float currTimeSum = 0.0f;

        public string debugTag;

        StackTrace constructorStacktrace;
        StackTrace setCommandStackTrace;

        public PrivateMonoCommand() {
            constructorStacktrace = new StackTrace();
        }

        internal bool setCommand(Action command, int repetitions = 1, float repPerSec = 1, float delayInSecBeforeFirstExecution = 0f) {
            this.command = command;
            this.repetitions = repetitions;
            // The rate is turned into an interval, e.g. repPerSec 2 gives 0.5 s.
            updateRateInSeconds = 1f / repPerSec;
            this.delayInSecBeforeFirstExecution = delayInSecBeforeFirstExecution;
            setCommandStackTrace = new StackTrace();
            return true;
        }

        public void Update() {
            currTimeSum += Time.deltaTime;
            // Time keeps accumulating through the initial delay.
            if (firstTime && currTimeSum < delayInSecBeforeFirstExecution) {
                return;
            }
            // The first update past the delay only clears the flag. currTimeSum is not reset, so
            // with a 1 s delay and a 1 s interval the command can run on the very next update.
            if (firstTime) {
                firstTime = false;
                return;
            }

            if (currTimeSum > updateRateInSeconds) {
                // Setting the timer to zero rather than subtracting the interval drops any
                // overshoot.
                currTimeSum = 0;
                try {
                    if (debugTag == null) {
                        debugTag = "GO:" + gameObject.name;
                    }
                    if (command != null) {
                        command();
                    }
                } catch (Exception e) {
                    if (setCommandStackTrace != null) {
                        // The setCommand trace is the inner wrapper. The scene path and
                        // constructor trace go outermost.
                        e = new Exception("  > setCommandTrace=" + setCommandStackTrace, e);
                    }
                    e = new Exception("  > " + gameObject.aEx_getPathInScene() + "  > constructorTrace=" + constructorStacktrace, e);
                    Log.e(e, gameObject);
                }

                //! if repetitions<0, repeat infinitely
                if (repetitions >= 0) {
                    // With repetitions 1, the count drops to 0 and the component is removed after
                    // one run. A passed 0 becomes -1 and is removed after one run too.
                    --repetitions;
                    if (repetitions <= 0) {
                        this.aEx_RemoveFromParent(false);
                    }
                }

            }
        }
    }
}

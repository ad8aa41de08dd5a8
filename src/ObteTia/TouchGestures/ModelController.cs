/*
 * Runs the gesture test session. For each queued gesture id it shows a tutorial screen and then
 * the test HUD, and leads the movable cube through a path of grid positions while timing each
 * step. Each step puts the cube back at the current grid child and places a blue sphere at the
 * next child. It then registers a callback with MovableObjManager that fires when the cube comes
 * near the sphere, records the time and either starts the next step or ends the gesture. A
 * finished gesture stores its summed time and dequeues the next id, and an empty queue leads to
 * the closing screens. The cube and the grid are found in the scene by name.
 */
using System;
using System.Collections.Generic;
using ObteTia.TouchGestures.TestUi;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObteTia.TouchGestures
{
    public class ModelController:MonoBehaviour
    {
        /// <summary>
        /// Seventeen: reaching step 17 ends a gesture, so each gesture has 17 timed moves through
        /// grid children 0 to 17, which needs 18 children under Grid.
        /// </summary>
        private const int MAX_STEP_INDEX = 18 - 1;
        /// <summary>
        /// Instruction text per step, read at index step + 1, so entry 0 is never shown and entries
        /// 1 to 17 label the 17 moves.
        /// </summary>
        private static string[] textToShowToUser = new[]
        {
            "leer",
            "zu dir hin",
            "nach rechts",
            "von dir weg",
            "nach rechts",
            "zu dir hin",
            "nach unten",
            "von dir weg",
            "nach links",
            "zu dir hin",
            "nach links",
            "von dir weg",
            "nach unten",
            "zu dir hin",
            "nach rechts",
            "von dir weg",
            "nach rechts",
            "zu dir hin"
        };
        public int currentStep = 0;
        /// <summary>
        /// Stays -1 until the first gesture is dequeued; the HUD reads it to decide whether to show
        /// the axis buttons.
        /// </summary>
        public int currentGesture = -1;

        /// <summary>
        /// Seconds per completed step of the current gesture; cleared each time a gesture starts,
        /// so totals cover one gesture only.
        /// </summary>
        List<float> stepDurations = new List<float>();
        /// <summary>
        /// Holds one entry per finished gesture: the gesture id and its summed seconds, listed on
        /// the final statistics screen.
        /// </summary>
        List<Pair<int, float>> statisticsPerGesture = new List<Pair<int, float>>();
        private Queue<int> gestures;
        private Text currentTaskTextComp;

        /// <summary>
        /// Returns this component through the Singleton helper, passing createIfNull on to it.
        /// </summary>
        public static ModelController instance(bool createIfNull)
        {
            return Singleton.instance<ModelController>(createIfNull);
        }

        private SimpleUiScreen ui;

        /// <summary>
        /// Entry point from the start screen: copies the order into a queue (a repeated id is run
        /// again), keeps the ui for later screens, resets the counters and starts the first
        /// gesture.
        /// </summary>
        internal void initWithGestures(IEnumerable<int> gestureIds, SimpleUiScreen ui)
        {
            gestures = new Queue<int>(gestureIds);
            this.ui = ui;
            currentGesture = -1;
            currentStep = 0;
            switchToNextGestureAndStartWithTutorialUi();
        }

        internal int getCountOfRemainingGestures()
        {
            return gestures.Count;
        }

        private void switchToNextGestureAndStartWithTutorialUi()
        {
            // Dequeues the next id; when none remain, the thank-you screen is shown instead of a
            // tutorial.
            if (switchToNextGestureMode())
            {
                // The tutorial receives the callback that starts the actual test once the user
                // closes it.
                var targetUi = new TourTutorialScreen(userClosedTutorialUiAndIsReadyToStart);
                ui.show(targetUi);
            }
            else
            {
                ui.show(showYouAreFinishedScreen);
            }
        }

        private void showYouAreFinishedScreen(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var panel = f.newDefaultVerticalContainer(target, f.defaultSpacing);
            var res = @panel;
            res.aEx_addChild(
                f.newTextCaption("Vielen Dank"),
                false
            );
            res.aEx_addChild(
                f.newButton("Schließen", a => ui.show(showFinalStatsScreen)),
                false
            );
        }

        private void showFinalStatsScreen(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var panel = f.newDefaultVerticalContainer(target, f.defaultSpacing);
            var res = @panel;
            res.aEx_addChild(
                f.newTextCaption("Statistics"),
                false
            );

            foreach (var pair in statisticsPerGesture)
            {
                res.aEx_addChild(
                    f.newText("Gesture Nr. " + pair.first + ": " + pair.second + " seconds"),
                    false
                );
            }
            
            res.aEx_addChild(
                f.newButton("Quit App", a => Application.Quit()),
                false
            );
        }
                
        private bool switchToNextGestureMode()
        {
            if (gestures.Count == 0)
            {
                return false;
            }

            currentGesture = gestures.Dequeue();
            return true;
        }

        internal void userClosedTutorialUiAndIsReadyToStart()
        {
            initWithCurrentGesture();
            ui.show(new TouchGestureTestsHud());
        }

        private void initWithCurrentGesture()
        {
            currentStep = 0;
            stepDurations.Clear();
            setupForNextGestureMode(currentGesture);
            switchToNewTargetPos();
        }

        private void setupForNextGestureMode(int newGesture)
        {
            getOrAddMovableCube().aEx_destroy(false);
            getMovableObjManager().setupForGestureMode(newGesture);
            resetToCurrentStartPos();
        }

        internal void resetToCurrentStartPos()
        {
            // Also bound to the HUD's undo icon so the user can put the cube back at the current
            // step's start.
            getOrAddMovableCube().transform.position = getCurrentStartPos();
        }

        MovableObjManager getMovableObjManager()
        {
            return getOrAddMovableCube().aEx_GetOrAddComponent<MovableObjManager>();
        }

        internal void setCurrentTaskTextComp(Text text)
        {
            currentTaskTextComp = text;
        }

        internal void lockTransitionToX()
        {
            setDirection(Vector3.right);
        }

        internal void lockTransitionToY()
        {
            setDirection(Vector3.up);
        }

        internal void lockTransitionToZ()
        {
            setDirection(Vector3.forward);
        }

        /// <summary>
        /// Only gesture 5 adds OneFingerDragOnXYZ, so in other modes the lookup finds nothing and
        /// just an error is logged; on success the device vibrates as feedback.
        /// </summary>
        static void setDirection(Vector3 v)
        {
            var oneFingerDragOnXYz = getOrAddMovableCube().GetComponent<OneFingerDragOnXYZ>();
            if (oneFingerDragOnXYz != null)
            {
                oneFingerDragOnXYz.movementAxis = v;
                CommandDeviceVibrate.vibrateOnce();
            }
            else
            {
                Debug.LogError("OneFingerDragOnXYZ not found, this should not happen, ui still visible?");
            }
        }

        public void switchToNewTargetPos()
        {
            var oldStartPos = getCurrentStartPos();
            var currentTargetPos = getCurrentTargetPos();
            resetToCurrentStartPos();
            setTextForCurrentStep(currentStep, currentTaskTextComp);
            // Captured per step; the closure below subtracts it from Time.time when the target is
            // reached, giving that step's seconds.
            var startTime = Time.time;
            var blueTargetBall = createBlueTargetBall(currentTargetPos);
            // The manager keeps one pending callback, so this call replaces any earlier one. The
            // callback runs once, then either ends the gesture or re-enters this method for the
            // next step.
            getMovableObjManager().setNewTargetPos(
                currentTargetPos,
                () =>
                {
                    stepDurations.Add(Time.time - startTime);
                   
                    CommandDeviceVibrate.vibrateTwice();
                    blueTargetBall.aEx_destroy(false);
                    currentStep++;
                    // Example: after the move to child 17, currentStep becomes 17, equal to
                    // MAX_STEP_INDEX, so the gesture ends instead of starting a move from child
                    // 17.
                    if (currentStep >= MAX_STEP_INDEX)
                    {
                        onAllStepsForGestureFinished();
                    }
                    else
                    {
                        switchToNewTargetPos();
                    }
                }
            );
        }

        static void setTextForCurrentStep(int currentStep, Text currentTaskTextComp)
        {
            // Any exception while setting the text, such as an out-of-range index, is logged and
            // the step goes on without new text.
            try
            {
                if (currentTaskTextComp != null)
                {
                    currentTaskTextComp.text = textToShowToUser[currentStep + 1];
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void onAllStepsForGestureFinished()
        {
            // Folds the durations with addition into the gesture's total seconds.
            var toAdd = stepDurations.ReduceFold((sum, stepDuration) => sum + stepDuration);
            statisticsPerGesture.Add(new Pair<int, float>(currentGesture, toAdd));
            switchToNextGestureAndStartWithTutorialUi();
        }

        static GameObject createBlueTargetBall(Vector3 currentTargetPos)
        {
            var cube = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            cube.aEx_setColor(Color.blue);
            // The sphere's collider is turned off; reaching the target is detected by distance in
            // MovableObjManager, not by collision.
            cube.GetComponent<SphereCollider>().aEx_setEnabled(false);
            setScale(cube, 0.4f);
            cube.transform.position = currentTargetPos;

            return cube;
        }

        private static void setScale(GameObject o, float scale)
        {
            o.transform.localScale = new Vector3(scale, scale, scale);
        }

        static GameObject getOrAddMovableCube()
        {
            // Looked up by name on every call; if none exists, a red cube of scale 0.5 is created
            // and named so later calls find it.
            var cube = GameObject.Find("MovableCube");

            if (cube == null)
            {
                cube = GameObject.CreatePrimitive(PrimitiveType.Cube);

                cube.name = "MovableCube";
                cube.aEx_setColor(Color.red);
                setScale(cube, 0.5f);
            }
            return cube;
        }

        static GameObject getGrid()
        {
            return GameObject.Find("Grid");
        }

        public static Vector3 get3DPosForStep(int step)
        {
            // Step n maps to the Grid's nth child, so the children's order defines the path.
            return getGrid().aEx_GetChild(step).transform.position;
        }

        Vector3 getCurrentStartPos()
        {
            return get3DPosForStep(currentStep);
        }

        Vector3 getCurrentTargetPos()
        {
            // Past the last index the target wraps to child 0; during steps currentStep stays
            // below MAX_STEP_INDEX, so the first branch is the one taken.
            return currentStep < MAX_STEP_INDEX ? get3DPosForStep(currentStep + 1) : get3DPosForStep(0);
        }
    }
}

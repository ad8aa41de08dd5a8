using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Transitions;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace RenraVo.SimpleUi
{
    // Executing in core edit mode makes sure that our instance starts before the ui modifier starts in its enable event.
    [ExecuteInEditMode]
    [RequireComponent(typeof(SubmitAndCancelHandler))]
    public class SimpleUiScreen : MonoBehaviour
    {
        /// <summary>
        /// Upper bound, in seconds, for one createUi() call; generateUi only logs an error when it
        /// is exceeded and still shows the screen.
        /// </summary>
        private const float MAX_DURATION_IN_S_ALLOWED_FOR_CREATEUI = 0.1f;

        /// <summary>
        /// no args, return void
        /// 
        /// Gets triggered to cause the old UI to recreate itself
        /// - for example after changing user settings
        /// </summary>
        public const string EVENT_RECREATE_UI = "EventRecreateUi";

        /// <summary>
        /// <para>Parameters:</para>
        /// <para>arg0: Screen which created the UI</para>
        /// <para>arg1: Screen which was shown</para>
        /// <para>arg2: Generated UI as gameObject</para>
        /// 
        /// <para>Will be triggered after a screen was fully generated and setup</para>
        /// </summary>
        public const string EVENT_SHOW_SCREEN = "EventShowScreen";

        /// <summary>
        /// <para>No parameter.</para>
        /// 
        /// <para>Help and information could be show, additional features or other options,
        /// is dependent on the ui.</para>
        /// </summary>
        public const string EVENT_SHOW_MAC_OS_OPTIONS_SCREEN = "EventShowMacOsOptionsScreenRequestedByUser";

        /// <summary>
        /// <para>arg0: SimpleUiScreen source</para>
        /// <para>arg1: UiScreen screenToShow</para>
        /// <para>arg2: float durationInS</para>
        /// </summary>
        public const string EVENT_CREATE_SCREEN = "EventCreateScreen";

        /// <summary>
        /// Shared by every SimpleUiScreen instance and never reset, so each new canvas gets a
        /// higher sorting offset than all earlier ones, whichever screen made them.
        /// </summary>
        private static int screenCount = 0;
        private SimpleUiFactory _uiFactory;

        /// <summary>
        /// Keeps the screen that was last shown successfully through uiModifier, so
        /// initModifierIfAvailable can rebuild it when the component is enabled again.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private ScriptableObject persistedScriptableObject = null;

        #region Ui Animations

        /* 
		 * the ui what will fade in as animation
		 * 
		 * params: 
		 * arg0: wrapper gameObject which contains the new ui
		 * arg1: new ui as pair: <screen, gameObject of generated ui>
		 * arg2: previous ui as pair, null if no previous ui available (first ui of simpleuiscreen instance)
		 * arg3: delegate to call AFTER animation, required to hide the old ui
		 */
        public UnityEngine.Events.UnityAction<GameObject, Pair<UiScreen, GameObject>, Pair<UiScreen, GameObject>, Action>
            screenFadeInTransition;

        /// <summary>
        /// <para>arg0: ui gameobject which will be faded out</para>
        /// <para>arg1: delegate to call AFTER animation finishes</para>
        /// </summary>
        public UnityEngine.Events.UnityAction<Pair<UiScreen, GameObject>, Action> screenFadeOutTransition;

        #endregion Ui Animations

        /// <summary>
        /// The top of the stack is the screen currently shown. Each entry pairs a screen with the
        /// GameObject generated for it; that GameObject can be destroyed or null, in which case
        /// show(pair) generates it again.
        /// </summary>
        private Stack<Pair<UiScreen, GameObject>> uiHistory = new Stack<Pair<UiScreen, GameObject>>();

        /// <summary>
        /// Checked before lastScreenCanBeClosed: when this is true, closing the only screen quits
        /// the app instead of hiding the UI.
        /// </summary>
        public bool killAppOnLastScreenClosed = false;

        public bool lastScreenCanBeClosed = true;

        public bool autoAddTransisitonsOnDesktop = false;
        public bool autoAddTransisitonsOnMobile = false;

        /// <summary>
        /// Created lazily. If a master factory singleton exists, a copy of it is put on this
        /// GameObject, otherwise a plain factory is added. initFactory runs once for either one.
        /// </summary>
        public SimpleUiFactory uiFactory
        {
            get
            {
                if (_uiFactory == null)
                {
                    SimpleUiFactory masterFactory = Singleton.instance<SimpleUiFactory>(false);
                    if (masterFactory != null)
                    {
                        _uiFactory = masterFactory.CopyCloneInto<SimpleUiFactory>(gameObject);
                    }
                    else
                    {
                        _uiFactory = gameObject.aEx_GetOrAddComponent<SimpleUiFactory>();
                    }
                    _uiFactory.initFactory();
                }
                return _uiFactory;
            }

            set { _uiFactory = value; }
        }

        public static SimpleUiScreen getOrAddScreen(string screenName)
        {
            return Singleton.aEx_GetOrAddGOSingleton(screenName).aEx_GetOrAddComponent<SimpleUiScreen>();
        }

        /// <summary>
        /// Show the given screen.
        /// </summary>
        public ScriptableObject uiModifier
        {
            // The value is stored only if show accepts it, so a value that is not a UiScreen or
            // fails to show is never persisted.
            set
            {
                if (show(value as UiScreen, false))
                {
                    persistedScriptableObject = value;
                }
            }
        }

        /// <summary>
        /// Gets the current uiModifier.
        /// </summary>
        /// <typeparam name="T">Expected type of the uiModifier. Returns null if the type of the
        /// uiModifier does not equal this type.</typeparam>
        /// <returns>null if no screen is alive</returns>
        public T getCurrentUiModifier<T>() where T : UiScreen
        {
            // Any UiScreen that is not of type T makes the cast throw, and the catch turns that
            // into null.
            if (getCurrentScreenAndUi() == null)
            {
                return default(T);
            }
            try
            {
                return (T) getCurrentScreenAndUi().first;
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Gets the current uiModifier.
        /// </summary>
        /// <returns>null if no screen is alive</returns>
        public UiScreen getCurrentUiModifier()
        {
            return getCurrentUiModifier<UiScreen>();
        }

        /// <summary>
        /// Restarts the current screen with the new screenToShow- if possible.
        /// </summary>
        /// <returns></returns>
        public bool setCurrentUiModifier(UiScreen newUiModifier)
        {
            // restart screen
            // Nothing to do: ignore
            if (newUiModifier == null)
            {
                return false;
            }
            return show(newUiModifier);
        }

        /// <summary>
        /// During play, UI generation can be delayed until MainThread is ready; in that case the
        /// first attempt returns false and is retried on the next update.
        /// </summary>
        public void OnEnable()
        {
            if (!initModifierIfAvailable())
            {
                if (!SystemHelper.isExecutingScriptInEditMode(true))
                {
                    MonoCommandFactory.execOnNextUpdate(gameObject, () =>
                            {
                                initModifierIfAvailable();
                            });
                }
            }

            // add fading animations for desktop
            var addFadeTransitions = autoAddTransisitonsOnDesktop && SystemHelper.isDesktop();
            // Desktop and mobile each have their own flag, and either one can turn on the default
            // transitions.
            addFadeTransitions |= autoAddTransisitonsOnMobile && SystemHelper.isMobile();
            if (addFadeTransitions && !SystemHelper.isExecutingScriptInEditMode(true))
            {
                MonoCommandFactory.execOnNextUpdate(gameObject, () =>
                        {
                            // A target frame rate of 15 or lower skips the fade components; -1
                            // means no target was set, so fades are still added.
                            if (Application.targetFrameRate != -1 && Application.targetFrameRate <= 15)
                            {
                                // do only a very basic ui -> no fade for low end phones
                            }
                            else
                            {
                                if (GetComponent<IFadeInTransition>() == null)
                                {
                                    gameObject.aEx_GetOrAddComponent<DefaultFadeInTransition>();
                                }
                                if (GetComponent<IFadeOutTransition>() == null)
                                {
                                    gameObject.aEx_GetOrAddComponent<DefaultFadeOutTransition>();
                                }
                            }
                        });
            }

            // force rebuilding of generated ui
            EventBus.AddEventListener(this, EVENT_RECREATE_UI, () =>
            {
                // Rebuilds only the top screen: its UI is destroyed and the screen is shown again,
                // which pushes a new pair. Screens further down keep their old UI.
                if (uiHistory.Count > 0)
                {
                    var screen = uiHistory.Pop();
                    screen.second.aEx_destroy();
                    var success = show(screen.first);
                }
            });
        }

        private bool initModifierIfAvailable()
        {
            // Returning false here is what makes OnEnable schedule the retry for the next update.
            if (!MainThread.isReady && Application.isPlaying)
            {
                Log.e("Delaying UI generation until MainThread is ready");
                return false;
            }
            // already has an instance -> live again
            var instance = getCurrentScreenAndUi();
            // Re-enabling a screen that still has history just reactivates the current UI instead
            // of generating a new one.
            if (instance != null)
            {
                return show(instance);
            }

            // Not yet instantiated, create ui
            var newInstance = checkOtherComponentsForModifier();
            // A UiScreen component on this GameObject takes priority over the persisted one.
            if (newInstance == null)
            {
                newInstance = persistedScriptableObject as UiScreen;
            }

            if (newInstance != null)
            {
                // throw away possibly generated ui children
                gameObject.aEx_destroyAllChildren();

                return show(newInstance);
            }
            return false;
        }

        public bool cancelAndCloseUntilScreenReached(Type type)
        {
            // Stack enumeration runs from top to bottom, so LastOrDefault finds the oldest
            // matching screen, the one deepest in the history.
            var screenPair = uiHistory.LastOrDefault(e => e.first.GetType() == type);
            if (screenPair == null)
            {
                return false;
            }
            Pair<UiScreen, GameObject> lastScreen = getCurrentScreenAndUi();
            // Closes screens until the matching screen is on top. If any listener refuses to
            // cancel, this stops and leaves the screens that were already closed closed.
            while (screenPair != lastScreen)
            {
                if (!cancelAndCloseScreen())
                {
                    return false; // at least one screen failed to close
                }
                lastScreen = getCurrentScreenAndUi();
            }
            return true;
        }

        public void OnDisable()
        {
            if (!(GetComponentsInChildren<IFadeOutTransition>()).isNullOrEmpty())
            {
                Log.e("Disabling all children even though fadeout animation might still need to run..");
            }
            // when screen is destroyed before anim finished it may remain invisible
            hideAllChildren();
        }

        /// <summary>
        /// disables all gameobjects, childrens arent considered!
        /// </summary>
        private void hideAllChildren()
        {
            // Only direct children are deactivated: the UI containers or their animation wrappers.
            foreach (Transform transform in gameObject.transform)
            {
                var gameObject = transform.gameObject;
                gameObject.SetActive(false);
            }
        }

        private UiScreen checkOtherComponentsForModifier()
        {
            UiScreen[] screens = GetComponents<UiScreen>();
            if (screens.Length == 0)
            {
                return null;
            }

            // If several UiScreen components exist, only the first one is used.
            return screens[0];
        }

        public void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                cancelAndCloseScreen();
            }

            // Cmd+comma is the usual macOS shortcut for preferences; it is only broadcast here, so
            // listeners decide what to show.
            if (Input.GetKeyDown(KeyCode.Comma))
            {
                if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                {
                    EventBus.Broadcast(EVENT_SHOW_MAC_OS_OPTIONS_SCREEN);
                }
            }
        }

        /// <summary>
        /// Shows a new screen by simply using the passed delegate.
        ///
        /// The passed delegate must fill ui into the generateUiCallback's second parameter (gameObject). This allows to
        /// simply add a ui to the SimpleUiScreen without needing to add a UiModifier.
        /// </summary>
        /// <returns>true if delegate is called and show() returns true, else returns false</returns>
        public bool show(Action<SimpleUiScreen, SimpleUiFactory, GameObject> generateUiCallback,
            bool removeOldScreenFromHistory = false)
        {
            return show(new UiModifier(generateUiCallback), removeOldScreenFromHistory);
        }

        public int clearHistory()
        {
            var numDestroyedScreens = 0;
            // Empties the whole history, including the current screen, and returns how many UIs
            // were destroyed.
            while (hasAtLeastOneScreenLeft())
            {
                var uiElem = uiHistory.Pop();
                uiElem.second.aEx_destroy();
                numDestroyedScreens++;
            }
            return numDestroyedScreens;
        }


        /// <summary>
        /// Activates the already generated ui of the passed pair,
        /// or generates the ui of its screen if there is none yet.
        /// </summary>
        /// <param name="newCurrentUi"></param>
        private bool show(Pair<UiScreen, GameObject> newCurrentUi)
        {
            // A UI that is still alive is only reactivated and not pushed again, because it is
            // already in the history.
            if (newCurrentUi.second != null)
            {
                newCurrentUi.second.aEx_SetActive(true);
                var wrapper = newCurrentUi.second.transform.parent;
                if (wrapper != null && wrapper != transform)
                {
                    wrapper.gameObject.SetActive(true);
                }
                // note: dont add again

                return true;
            }
            return show(newCurrentUi.first);
        }

        private void setCanvasSortOrderToTop(GameObject ui)
        {
            if (ui == null)
            {
                Log.e("Passed GameObject was null!");
                return;
            }
            Canvas canvas = ui.GetComponent<Canvas>();
            if (canvas == null)
            {
                Log.e("No Canvas found in ui " + this, ui);
                return;
            }
            // Example: the first canvas ever gets +1, the next one +2 on top of its own sorting
            // order, so newer screens draw in front.
            screenCount++;
            canvas.sortingOrder += screenCount;
        }

        public bool show(UiScreen screenToShow, bool removeOldScreenFromHistory = false, bool fullscreen = true)
        {
            if (screenToShow == null)
            {
                Log.e("Passed screen was null!");
                return false;
            }
            if (!enabled)
            {
                enabled = true;
            }

            if (screenToShow is MonoBehaviour)
            {
                (screenToShow as MonoBehaviour).enabled = true;
                (screenToShow as MonoBehaviour).gameObject.aEx_SetActive(true);
            }


            // Checked only once MainThread is ready; before that the thread cannot be verified and
            // the call goes on.
            if (MainThread.isReady && !MainThread.isMainThread)
            {
                Log.e(".show() can only be called from the main thread! screen=" + this);
                return false;
            }


            var screenName = screenToShow.getScreenName();
            GameObject newCurrentUi = new GameObject("UI for " + screenName);

            // Hide old screen(s)

            var oldScreen = getCurrentScreenAndUi();

            // this part is executed after the fade in animation - hides the old ui (because the new one is in front of it)
            Action invokeAfterAnimation =
                () =>
                {
                    // Runs once the fade-in finishes, or straight away when there is no
                    // transition. Hiding the old UI any earlier would blank it during the
                    // animation.
                    // A screen that is not fullscreen leaves the old one visible behind it.
                    if (!fullscreen)
                    {
                        return;
                    }
                    if (oldScreen != null && oldScreen.second != null)
                    {
                        oldScreen.second.SetActive(false);
                        if (removeOldScreenFromHistory)
                        {
                            oldScreen.second.aEx_destroy();
                        }
                    }
                    // Counts active children but takes no action on the result.
                    assertActiveChildCountIsOne();
                };

            // now remove old one from the uiHistory - but after it was used for animations
            if (removeOldScreenFromHistory && hasAtLeastOneScreenLeft())
            {
                // The pop happens after oldScreen was captured, so the closure can still hide and
                // destroy its UI even though it is no longer in the history.
                uiHistory.Pop();
            }

            var newUi = new Pair<UiScreen, GameObject>(screenToShow, newCurrentUi);
            uiHistory.Push(newUi);


            // override targetTransition if null
            var targetTransition = screenFadeInTransition;
            // A delegate set on the field wins; otherwise an IFadeInTransition component on this
            // GameObject supplies one.
            if (targetTransition == null)
            {
                IFadeInTransition component = GetComponent<IFadeInTransition>();
                if (component != null)
                    targetTransition = component.setupFadeInTransition;
            }

            // Init UI
            initUiCanvas(newCurrentUi);

            // Setup animation
            if (targetTransition == null || SystemHelper.isExecutingScriptInEditMode(true))
            {
                // In edit mode no animation runs, so the UI is added directly and no wrapper is
                // created.
                gameObject.aEx_addChild(newCurrentUi);
            }
            else
            {
                GameObject animWrapper = new GameObject("AnimWrapper for " + screenName);
                gameObject.aEx_addChild(animWrapper);
                animWrapper.aEx_addChild(newCurrentUi);
                // The transition receives the old pair, which is null for the first screen, and
                // must call invokeAfterAnimation itself when it finishes.
                targetTransition(animWrapper, newUi, oldScreen, invokeAfterAnimation);
            }

            generateUi(newCurrentUi, screenToShow);

            setCanvasSortOrderToTop(newCurrentUi);
            // A screen-space canvas under a parent that is not at the origin ends up misplaced.
            // The check waits a frame so the generated canvas exists.
            if (gameObject.transform.position != Vector3.zero)
            {
                MonoCommandFactory.execOnNextFrame(this, () =>
                {
                    if (gameObject.GetComponentInChildren<Canvas>().renderMode != RenderMode.WorldSpace)
                    {
                        Log.e("The position of " + this + " is " + gameObject.transform.position +
                              "(!=0), UI not shown correctly on screen because of this");
                    }
                });
            }

            // fallback since call to actual delegate might not be registered
            if (targetTransition == null)
            {
                invokeAfterAnimation();
            }


            EventBus.Broadcast(EVENT_SHOW_SCREEN, this, screenToShow, newCurrentUi);
            return true;
        }

        public override string ToString()
        {
            string path = gameObject.aEx_getPathInScene();
            var uiModifier = getCurrentUiModifier();
            if (uiModifier != null)
            {
                path += "(with " + uiModifier.getScreenName() + ")";
            }
            return "[" + path + "]";
        }

        private void assertActiveChildCountIsOne()
        {
            // hold on: another screen might just fade out as the new one gets faded in...
            int count = 0;
            for (int i = 0; i < gameObject.aEx_GetChildCount(); i++)
            {
                var activeSelf = gameObject.aEx_GetChild(i).activeSelf;
                if (activeSelf)
                {
                    count++;
                }
            }
        }

        private void initUiCanvas(GameObject targetUiContainer)
        {
            uiFactory.setupAsCanvas(targetUiContainer);
        }

        /// <summary>
        /// Generates the ui of the passed screen within the given container.
        /// </summary>
        /// <param name="targetUiContainer">gameObject which will contain the main ui</param>
        private void generateUi(GameObject targetUiContainer, UiScreen screenToShow)
        {
            try
            {
                var startTimestamp = Time.time;
                // Time.time stays the same within a frame, so this duration is normally 0 when
                // createUi runs synchronously.
                screenToShow.createUi(this, uiFactory, targetUiContainer);
                var renderDurationInS = Time.time - startTimestamp;
                if (renderDurationInS > MAX_DURATION_IN_S_ALLOWED_FOR_CREATEUI)
                {
                    Log.e("createUi() of modifier " + screenToShow + " takes too long: durationInS=" +
                              renderDurationInS);
                }
                EventBus.Broadcast(EVENT_CREATE_SCREEN, this, screenToShow, renderDurationInS);
            }
            catch (Exception e)
            {
                // An exception inside createUi is only logged: the screen stays in the history and
                // show still returns true.
                Log.e("Error while creating screen " + screenToShow.getScreenName(), e);
            }


            // sets the layer of the given gameObject and all its children to the builtin UI layer
            targetUiContainer.aEx_setLayerInChildren(5);
        }

        static internal string EVENT_HANDLE_QUIT_APPLICATION = "EventQuitApplication";

        /// <summary>
        /// Always returns true, even when nothing was closed because the last screen may not be
        /// closed.
        /// </summary>
        private bool closeScreenAndBackToLast()
        {
            // try go back in uiHistory if first screen wasnt the last one opened - or -> close if closeApplication flag is true
            if (!backToLastScreen())
            {
                if (killAppOnLastScreenClosed)
                {
                    // A listener that handles the quit event stops the direct Application.Quit
                    // call.
                    if (!EventBus.Broadcast(EVENT_HANDLE_QUIT_APPLICATION))
                    {
                        quitApplication();
                    }
                }
                else if (lastScreenCanBeClosed)
                {
                    // no back target -> close whole UI
                    closeTheLastOpenScreen();
                }
            }
            return true;
        }

        private static void quitApplication()
        {
            // Application.Quit does nothing in the editor, so the log there marks where the app
            // would have quit.
            Application.Quit();
            if (SystemHelper.isRunningInUnityEditor())
            {
                Log.e("App would now execute Application.Quit");
            }
        }

        /// <summary>
        /// Close will always be executed on the screen on tos
        /// </summary>
        /// <returns><c>true</c>, if and close screen was cancelled, <c>false</c> otherwise.</returns>
        public bool cancelAndCloseScreen()
        {
            // With an empty history there is nothing to cancel, so the listeners are not even
            // asked.
            if (!hasAtLeastOneScreenLeft())
            {
                Log.e("No screen avaiable, cant execute cancel and close logic on " + this);
                return false;
            }

            if (cancelScreen())
            {
                return closeScreenAndBackToLast();
            }

            return false;
        }

        /// <summary>
        /// Saves the current screen and, if saving succeeded, closes it and goes back to the last screen.
        /// </summary>
        /// <returns></returns>
        public bool saveAndCloseScreen()
        {
            if (saveScreen()) // save first, then close
            {
                return closeScreenAndBackToLast();
            }
            return false;
        }

        /// <summary>
        /// Gets called by core when the user clicks on the cancel button (or presses the escape key)
        /// 
        /// This usually cancels the current screen and shows the last screen.
        /// </summary>
        /// <returns>true if back navigation was possible</returns>
        internal bool onCancelEventByUser()
        {
            return cancelAndCloseScreen();
        }

        private bool cancelScreen()
        {
            bool result = true;
            OnCancelListener[] componentsInChildren = GetComponentsInChildren<OnCancelListener>();
            // Every listener is called, even after one returns false; a single false vetoes the
            // close. With no listeners the result is true.
            foreach (var onCancelListener in componentsInChildren)
            {
                bool invoke = onCancelListener.onCancel();

                result &= invoke;
            }
            return result;
        }

        /// <summary>
        /// Gets called when the user submits; not supported yet, only logs an error.
        /// </summary>
        internal void onSubmitEventByUser()
        {
            Log.e("OnSubmit triggered by user, TODO not implemented!");
        }

        public bool saveScreen()
        {
            bool result = true;
            OnSaveListener[] onSaveListeners = GetComponentsInChildren<OnSaveListener>();
            if (onSaveListeners.isNullOrEmpty())
            {
                return result;
            }
            foreach (var onSaveListener in onSaveListeners)
            {
                // Every listener is saved, even after one fails; the close happens only when all
                // of them succeed.
                result &= onSaveListener.onSave();
            }
            return result;
        }


        /**
		 * Closes the current full screen ui and returns to the last open ui.
		 * 
		 * Returns false if back navigation wasnt possible.
		 */
        private bool backToLastScreen()
        {
            // With a single screen there is nothing to go back to; the caller then decides whether
            // to quit or hide.
            if (!hasPreviousScreen())
            {
                return false;
            }

            // The current screen is popped here, and the one below becomes the top that is shown
            // next.
            closeCurrentUiScreen();
            if (hasAtLeastOneScreenLeft())
            {
                var showTarget = getCurrentScreenAndUi();
                bool result = false;
                result = show(showTarget);
                return result;
            }

            return false;
        }

        private bool hasAtLeastOneScreenLeft()
        {
            return uiHistory.Count > 0;
        }

        /**
		 * Returns true for uiHistory.count > 1 - which means a back navigation is possible
		 */

        public bool hasPreviousScreen()
        {
            return uiHistory.Count > 1;
        }

        public Pair<UiScreen, GameObject> getCurrentScreenAndUi()
        {
            if (!hasAtLeastOneScreenLeft())
            {
                return null;
            }
            return uiHistory.Peek();
        }


        public GameObject getCurrentUi()
        {
            var pair = getCurrentScreenAndUi();
            if (pair == null)
            {
                return null;
            }
            return pair.second;
        }

        private void closeTheLastOpenScreen()
        {
            closeCurrentUiScreen();
            // Disabling the component stops the Escape handling in Update once nothing is left to
            // show.
            enabled = false;
        }

        private void closeCurrentUiScreen()
        {
            // Throws when the history is empty; callers check for at least one screen first.
            var currentUi = uiHistory.Pop();

            Action invokeAfterAnimation = () =>
            {
                // Destroys the UI only after the fade-out, and disables the screen component too
                // when it is a MonoBehaviour.
                currentUi.second.aEx_destroy();
                if (currentUi.first is MonoBehaviour)
                {
                    (currentUi.first as MonoBehaviour).enabled = false;
                }
            };

            // override null
            var targetTransition = screenFadeOutTransition;
            if (targetTransition == null)
            {
                IFadeOutTransition component = GetComponent<IFadeOutTransition>();
                if (component != null)
                    targetTransition = component.setupFadeOutTransition;
            }

            // Setup animation
            if (targetTransition == null)
            {
                invokeAfterAnimation();
            }
            else
            {
                targetTransition(currentUi, invokeAfterAnimation);
            }
        }
    }

    internal class SubmitAndCancelHandler : EventTrigger
    {
        public override void OnSubmit(BaseEventData data)
        {
            // Submit and cancel UI events reach the screen on the same GameObject, which the
            // RequireComponent attribute adds this handler to.
            SimpleUiScreen screen = gameObject.GetComponent<SimpleUiScreen>();
            if (screen != null)
            {
                screen.onSubmitEventByUser();
            }
        }

        public override void OnCancel(BaseEventData data)
        {
            SimpleUiScreen screen = gameObject.GetComponent<SimpleUiScreen>();
            if (screen != null)
            {
                screen.onCancelEventByUser();
            }
        }
    }
}

using System;
using UnityEngine;
using RenraVo.SimpleUi.Util;

/// <summary>
/// Turns app launch arguments and native intent callbacks into EventBus broadcasts.
/// </summary>
public class IntentFilter : MonoBehaviour {
  public const string EVENT_ON_INTENT_FILTER = "OnIntentFilter";

  private const string GO_NAME = "IntentFilter";

  public static IntentFilter instance() {
    return Singleton.aEx_GetOrAddGOSingleton(GO_NAME).aEx_GetOrAddComponent<IntentFilter>();
  }

  public void Awake() {
    // The name must stay fixed, since the native side sends OnIntentFilter to this object by name.
    name = GO_NAME;
    NativeTools.instance(); // init the singleton in native code
  }

  public void OnIntentFilter(string intentData) {
    // Delay the broadcast so the native side has finished its work before it is used
    MonoCommandFactory.execOnNextUpdate(gameObject, () => {
      MonoCommandFactory.execOnNextUpdate(gameObject, () => {
        EventBus.Broadcast(EVENT_ON_INTENT_FILTER, intentData);
      }, 1, 1);
    }, 1, 1, 0.2f);
  }

  /*
	 * this function registers file intents while app is running (OnApplicationPause(false))
	 */
  void OnApplicationPause(bool pause) {
    if (!pause) {
      // On resume, every launch argument is sent again, so listeners can get the same value more
      // than once.
      broadcastCommandLineArgs();
    }
  }


  private bool broadcastCommandLineArgs() {
    bool res = false;
    try {
      var args = getCurrentIntents();
      if (!args.isNullOrEmpty()) {
        foreach (var arg in args) {
          // Returns true if any broadcast reported success.
          res |= EventBus.Broadcast(EVENT_ON_INTENT_FILTER, arg);
        }
      }
    } catch (Exception ex) {
      // Errors are only logged, and the method then returns false.
      Log.e(ex);
    }
    return res;
  }

  public string[] getCurrentIntents() {
    var args = Environment.GetCommandLineArgs();
    if (args == null) return new string[0];
    return args;
  }
}

/*
 * Runs the assigned onDestroy action when the component is destroyed, or logs an error through
 * Log.e.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace RenraVo.SimpleUi.Util
{
    class OnDestroyListener : MonoBehaviour
    {
	    public UnityAction onDestroy;

	    public void OnDestroy() {
		    if (onDestroy != null) {
			    onDestroy();
			    return;
		    }
		    Log.e("onDestroy Action not yet set");
	    }
    }
}

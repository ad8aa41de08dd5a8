using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.Transitions
{
    // Animates a new screen in. animWrapper holds the new UI; oldUi is null for the first screen.
    // The transition must call invokeAfterAnimation when it is done, which hides the old UI.
    public interface IFadeInTransition
    {
        void setupFadeInTransition(GameObject animWrapper, Pair<UiScreen, GameObject> newUi, Pair<UiScreen, GameObject> oldUi, Action invokeAfterAnimation);
    }

    // Animates a closed screen out; invokeAfterAnimation destroys its UI and must be called once
    // the animation is done.
    public interface IFadeOutTransition
    {
        void setupFadeOutTransition(Pair<UiScreen, GameObject> ui, Action invokeAfterAnimation);
    }
}

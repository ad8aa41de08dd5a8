using System;
using UnityEngine;

namespace RenraVo.SimpleUi
{
    // A screen whose UI is built by the given callback.
    public class UiModifier : UiScreen
    {
        private readonly Action<SimpleUiScreen, SimpleUiFactory, GameObject> generateUi;

        public UiModifier(Action<SimpleUiScreen, SimpleUiFactory, GameObject> generateUi)
        {
            this.generateUi = generateUi;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            generateUi(ui, f, target);
        }

        // Named after the class that wrote the callback, e.g. "MainScreen".
        public override string ToString()
        {
            var t = generateUi.Method.DeclaringType;
            while (t.DeclaringType != null && t.Name.StartsWith("<"))
            {
                t = t.DeclaringType;
            }
            return t.Name;
        }
    }
}

/*
 * Extends Unity's Dropdown so outside code can react to the click blocker that appears and
 * disappears with the option list, through two optional callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI
{
    public class DropdownExt : Dropdown
    {
        public Action<GameObject> onBlockerCreated;
        public Action<GameObject> onBlockerDestroyed;
        public class RemoteContr
        {
            //Attach an action to select a specific element in the list
            public Func<int, bool> selectEntry;
            internal Func<int> getSelectedEntry;
        }

        protected override GameObject CreateBlocker(Canvas rootCanvas)
        {
            var blocker = base.CreateBlocker(rootCanvas);
            if(onBlockerCreated!=null)
            {
                // Runs after the base has built the blocker, so the listener gets the finished
                // object.
                onBlockerCreated(blocker);

            }
            return blocker;
        }

        protected override void DestroyBlocker(GameObject blocker)
        {
            if (onBlockerDestroyed != null)
            {
                // Runs before the base destroys the blocker, while the object is still valid.
                onBlockerDestroyed(blocker);
            }
            base.DestroyBlocker(blocker);
        }

    }
}

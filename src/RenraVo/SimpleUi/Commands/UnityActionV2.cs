using System;
using UnityEngine.Events;

namespace RenraVo.SimpleUi.Commands {
    // A parameterless, serializable event that listeners can be added to.
    [Serializable]
    public class UnityActionV2 : UnityEvent {
    }
}

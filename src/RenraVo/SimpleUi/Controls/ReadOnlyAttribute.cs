using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    // Marks a field that the inspector shows but does not let the user edit.
    public class ReadOnlyAttribute : PropertyAttribute {
    }
}

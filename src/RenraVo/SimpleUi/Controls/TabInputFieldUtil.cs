using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Controls {
    // Tab moves the focus to the next input field below this object, Shift+Tab to the previous one.
    public class TabInputFieldUtil : MonoBehaviour {
        void Update() {
            if (!Input.GetKeyDown(KeyCode.Tab)) {
                return;
            }
            var fields = GetComponentsInChildren<InputField>();
            for (int i = 0; i < fields.Length; i++) {
                if (fields[i].isFocused) {
                    bool back = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                    var next = fields[(i + (back ? fields.Length - 1 : 1)) % fields.Length];
                    next.Select();
                    next.ActivateInputField();
                    return;
                }
            }
        }
    }
}

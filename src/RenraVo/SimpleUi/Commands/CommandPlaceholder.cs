/*
 * Click target whose OnPointerClick goes to an empty onClick method. Its public strings hold a
 * note and a target name for the inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace RenraVo.SimpleUi.Commands {
	public class CommandPlaceholder : MonoBehaviour, IPointerClickHandler {
		public string onClickInfo = "No command set! Delete this placeholder script from the object";
		public string targetName = "";

		public void onClick() {
		}

		public void OnPointerClick( PointerEventData eventData ) {
            onClick();
		}

		public void Start() {
		}
	}
}

using UnityEngine;

namespace CaldaDor.UI
{
	// Shows or hides this object when the EventBus event eventName carries true or false; it keeps
	// listening while hidden.
	public class ShowHideEventListener : MonoBehaviour
	{
		private string _eventName;

		public string eventName
		{
			get { return _eventName; }
			set
			{
				if (_eventName != null) EventBus.RemoveEventListener(this, _eventName);
				_eventName = value;
				if (value != null) EventBus.AddEventListener<bool>(this, value, show => gameObject.SetActive(show));
			}
		}

		public void OnDestroy()
		{
			EventBus.RemoveAllEventListeners(this);
		}
	}
}

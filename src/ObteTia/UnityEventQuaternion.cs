/*
 * Serializable Quaternion UnityEvent, so its listeners can be assigned in the Inspector.
 */
using UnityEngine.Events;

namespace ObteTia
{
  [System.Serializable]
  public class UnityEventQuaternion : UnityEvent<UnityEngine.Quaternion>
  {
  }
}

/*
 * Serializable Vector2 UnityEvent, so its listeners can be assigned in the Inspector.
 */
using System;
using UnityEngine.Events;

namespace ObteTia
{
  [Serializable]
  public class UnityEventVec2 : UnityEvent<UnityEngine.Vector2>
  {
  }
}

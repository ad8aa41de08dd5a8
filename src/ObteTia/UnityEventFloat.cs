/*
 * Serializable float UnityEvent, so its listeners can be assigned in the Inspector.
 */
using System;
using UnityEngine.Events;

namespace ObteTia
{
  [Serializable]
  public class UnityEventFloat : UnityEvent<float>
  {
  }
}

/*
 * Serializable UnityEvent taking two Vector2 arguments, with listeners assignable in the
 * Inspector.
 */
using UnityEngine.Events;

namespace ObteTia
{
  [System.Serializable]
  public class UnityEventVec2Vec2 : UnityEvent<UnityEngine.Vector2, UnityEngine.Vector2>
  {
  }
}

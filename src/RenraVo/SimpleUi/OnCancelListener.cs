/*
 * Unity component exposing a public bool-returning delegate for cancel handling.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi
{
	public class OnCancelListener : MonoBehaviour
	{
		public Func<bool> onCancel;
	}
}

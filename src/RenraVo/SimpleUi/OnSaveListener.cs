/*
 * Unity component exposing a public bool-returning delegate for save handling.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi
{
	public class OnSaveListener : MonoBehaviour
	{
		public Func<bool> onSave;
	}
}

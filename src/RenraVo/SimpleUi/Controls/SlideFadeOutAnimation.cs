/*
 * Moves an object along the main camera's backward direction while fading all its colored mesh
 * materials over duration seconds, then disables itself and calls onFadeOutComplete. OnEnable
 * starts the timer and collects each child material that has a _Color property, switching it to
 * transparent rendering and recording its starting alpha. Update then scales each alpha by the
 * timer value. In VR mode the object stays in place and only fades.
 */
using System;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections.Generic;
using RenraVo.SimpleUi.Controls;

namespace RenraVo.SimpleUi.Controls
{
    class SlideFadeOutAnimation : MonoBehaviour
    {
        internal Action onFadeOutComplete;
        public float duration = 3;
        public float speed = 10;
        public float alphaDelay = 2;
        /// <summary>
        /// Created anew on each enable, so re-enabling the component restarts the timer and
        /// collects the materials again.
        /// </summary>
        Func<float> countdown;
        public bool isVrMode;
        Material[] materialsWithColors;
        /// <summary>
        /// Parallel to materialsWithColors: the entry at index i is that material's alpha when the
        /// fade began.
        /// </summary>
        float[] startAlphas;

        public void OnEnable()
        {
            countdown = TimerCountdown.newTimeCounter2(duration);
            isVrMode = VRHelper.IsHmd();

            List<Material> l;
            List<float> startAlphas;
            getAllChildrenMaterialsWhichHaveColors(gameObject, out l, out startAlphas);
            materialsWithColors = l.ToArray ();
            this.startAlphas = startAlphas.ToArray ();
        }

        static void getAllChildrenMaterialsWhichHaveColors(GameObject go, out List<Material> l, out List<float> startAlphas)
        {
            var meshRenderers = go.GetComponentsInChildren<MeshRenderer>();
            l = new List<Material>();
            startAlphas = new List<float>();
            foreach (var n in meshRenderers)
            {
                // Materials without _Color are logged and skipped, so they never fade.
                if (n.material.HasProperty("_Color"))
                {
                    n.material.setRenderingMode(RenderingMode.Transparent);

                    Debug.Log(string.Empty + n.gameObject + ".alpha=" + n.material.color.a);
                    l.Add(n.material);
                    startAlphas.Add (n.material.color.a);
                }
                else
                {
                    Debug.LogError("'"+n.gameObject+"' does not have a color");
                }
            }
        }

        void Update()
        {
            // Subtracting the camera's forward vector moves the object back toward the camera at
            // speed units per second.
            if(!isVrMode)transform.position -= Camera.main.transform.forward * Time.deltaTime * speed;

            var p = countdown();
            for (int i = 0; i < materialsWithColors.Count (); i++)
            {
                Material m = materialsWithColors [i];
                var col = m.color;
                // With alphaDelay 2 and a starting alpha of 1, alpha is capped at 1 while p ≥ 0.5
                // and equals 2p below that. The cap also keeps alpha from ever exceeding 1.
                col.a = Mathf.Min(1, alphaDelay*p * startAlphas [i]);
                m.color = col;
            }

            // Only an exact 0 from countdown ends the fade. Disabling the component stops further
            // Update calls before the callback runs.
            if (p == 0)
            {
                enabled = false;
                if (onFadeOutComplete != null) onFadeOutComplete();
            }
        }
    }
}

using UnityEngine;
using RenraVo.SimpleUi.Util;

namespace CaldaDor.Controller
{
    class KeyboardInputControl : MonoBehaviour
    {
        private Holobuilder zenterio;

        public KeyboardInputControl()
        {
  
        }

        public void OnEnable()
        {
            // This relies on a Holobuilder component on the same object; without one, Update throws
            // on the first arrow key press.
            zenterio = GetComponent<Holobuilder>(); 
        }

        public void Update()
        {
            // GetKeyUp fires once, on release, so holding a key switches only one slide.
            if (Input.GetKeyUp (KeyCode.LeftArrow))
            {
                zenterio.switchToPreviousSlide();
            }
            if (Input.GetKeyUp (KeyCode.RightArrow))
            {
                zenterio.switchToNextSlide();
            }

            // Home quits only when running on a head-mounted display.
            if (Input.GetKeyUp(KeyCode.Home) && VRHelper.IsHmd())
            {
                Application.Quit();
            }
        }
    }
}

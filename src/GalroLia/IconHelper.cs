/*
 * Caches icon sprites loaded from assets and wires the clickable HDR icon, whose sprite mirrors
 * the HDR setting in JobWalkSettings. The three tour icons load on first read, while the two HDR
 * sprites load when the class is first used.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GalroLia {
    public static class IconHelper {
        private static Sprite _thetaIcon;
        public static Sprite thetaIconIcon {
            get {
                // Unity objects compare as false when null or destroyed, so a destroyed sprite is
                // loaded again on the next read.
                if(!_thetaIcon)
                    _thetaIcon = IO.loadAsset<Sprite>("GalroLia/Icons/ic_connect_theta_computer");
                return _thetaIcon;
            }
        }

        private static Sprite _completedTour;
        public static Sprite completedTour {
            get {
                if(!_completedTour)
                    _completedTour = IO.loadAsset<Sprite>("GalroLia/Icons/ic_completed_tour");
                return _completedTour;
            }
        }

        private static Sprite _unfinishedTour;
        public static Sprite unfinishedTour {
            get {
                if(!_unfinishedTour)
                    _unfinishedTour = IO.loadAsset<Sprite>("GalroLia/Icons/ic_unfinished_tour");
                return _unfinishedTour;
            }
        }

        private static Sprite hdrOnImg = IO.loadAsset<Sprite>("GalroLia/Icons/ic_hdr_on");
        private static Sprite hdrOffImg = IO.loadAsset<Sprite>("GalroLia/Icons/ic_hdr_off");

        /// <summary>
        /// Holds only the handler from the latest setupHDRIcon call; each call replaces it.
        /// </summary>
        private static UnityAction<GameObject> onHDRIconClicked;
        public static void setupHDRIcon(SimpleUiFactory f, GameObject hdrIcon) {
            onHDRIconClicked = delegate (GameObject a)
            {
                // The log reads the setting separately, before the toggle, so it shows the value
                // being requested.
                Debug.Log("set HDR: " + !JobWalkSettings.getHDREnabled());
                // Asks for the opposite of the current value, so HDR off requests true, and on
                // success the icon switches to hdrOnImg; a false result leaves the sprite
                // unchanged and shows the toast.
                if (JobWalkSettings.setHDREnabled(!JobWalkSettings.getHDREnabled()))
                    replaceSpriteOnHDRIcon(hdrIcon);
                else
                    SimpleUi.UI.Toast.show("Can't switch HDR option, waiting for 360 camera to be connected", 16, 1.5f);
            };
            f.setOnClick(hdrIcon, onHDRIconClicked);
        }

        /// <summary>
        /// The object must carry an Image component; its sprite is chosen from the setting as it
        /// stands now, not from any earlier toggle.
        /// </summary>
        public static void replaceSpriteOnHDRIcon(GameObject hdrIcon) {
            Image icon = hdrIcon.GetComponent<Image>();
            icon.sprite = JobWalkSettings.getHDREnabled() ? hdrOnImg : hdrOffImg;
        }

        public static GameObject getHDRImgOffGO(SimpleUiFactory f) {
            // Each call builds a new image object; only the sprite is shared.
            GameObject imgGO = f.newImage(hdrOffImg);
            return imgGO;
        }
        public static GameObject getHDRImgOnGO(SimpleUiFactory f) {
            GameObject imgGO = f.newImage(hdrOnImg);
            return imgGO;
        }
    }
}

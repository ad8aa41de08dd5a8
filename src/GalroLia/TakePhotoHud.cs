/*
 * createUi stacks an action bar, a live WebCamTexture preview and a shutter button, and ties the
 * camera to the target's LifecycleListener: the first callback plays it, the other two stop it.
 * The shutter copies the current frame into a temporary texture and writes it through
 * IO.saveTextureAsJpg. Only after a successful save does it stop the camera and ask onPhotoTaken
 * whether to close.
 */
using System;
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;

namespace GalroLia {
    // Device camera screen: a live preview; the shutter saves a JPG to the given file and hands it
    // to onPhotoTaken, which returns true when this screen shall close itself.
    public class TakePhotoHud : UiScreen {
        private readonly FileX photoFile;
        private readonly Func<FileX, bool> onPhotoTaken;
        private WebCamTexture cam;

        public TakePhotoHud(FileX photoFile, Func<FileX, bool> onPhotoTaken) {
            this.photoFile = photoFile;
            this.onPhotoTaken = onPhotoTaken;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            GameObject vertical = f.newDefaultVerticalContainer(target);
            vertical.aEx_addChild(f.newActionbar(ui, "Take photo of your sheet"));
            // 1920×1080 is only a request; the device may deliver another size, which is why
            // takePhoto reads cam.width and cam.height.
            cam = new WebCamTexture(1920, 1080);
            cam.Play();
            vertical.aEx_addChild(f.newRawImage(cam, 1f));
            vertical.aEx_addChild(f.newButton("TAKE PHOTO", 0.6f, JWConstants.accentColor, a => takePhoto(ui)));
            target.aEx_GetOrAddComponent<LifecycleListener>().setup(() => cam.Play(), () => cam.Stop(), () => cam.Stop());
        }

        private void takePhoto(SimpleUiScreen ui) {
            // The lifecycle callbacks or an earlier shot may have stopped the camera; restarting
            // it here also brings the preview back after a shot that did not close the screen.
            if (!cam.isPlaying) {
                cam.Play();
            }
            var tex = new Texture2D(cam.width, cam.height, TextureFormat.RGB24, false);
            tex.SetPixels32(cam.GetPixels32());
            tex.Apply();
            bool saved = IO.saveTextureAsJpg(tex, photoFile);
            // Destroyed whether or not the save worked, so no texture is left behind by either
            // path.
            tex.destroy();
            // On failure the camera keeps running and the screen stays open, so the user can try
            // again.
            if (!saved) {
                SimpleUi.UI.Toast.show("Could not save the photo");
                return;
            }
            // Stopped before the callback; if onPhotoTaken returns false the preview stays frozen
            // until the button is pressed again.
            cam.Stop();
            if (onPhotoTaken != null && onPhotoTaken(photoFile)) {
                ui.saveAndCloseScreen();
            }
        }
    }
}

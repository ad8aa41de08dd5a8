/*
 * Lets the user choose a .png or .jpg from the pictures folder and copies it into destFolder.
 * createUi keeps the screen and opens the file dialog. The dialog's callback reads the stream,
 * writes a timestamp-named file, closes the screen and passes the file to onItemPicked. A failed
 * pick or any exception closes the screen without calling onItemPicked.
 */
using System;
using UnityEngine;
using RenraVo.SimpleUi.Util;
using System.IO;

namespace RenraVo.SimpleUi.UI
{
    public class ImagePicker : UiScreen
    {
        private SimpleUiScreen ui;
        FileX destFolder;

        [System.Runtime.InteropServices.DllImport("__Internal")]
        private static extern void LoadImagePicker(int maxWidth, int maxHeight, int x, int y, int width, int height);

        System.Func<FileX, SimpleUiScreen, bool> onItemPicked;
        public ImagePicker(FileX destFolder, System.Func<FileX, SimpleUiScreen, bool> onItemPicked)
        {
            this.destFolder = destFolder;
            this.onItemPicked = onItemPicked;

        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            this.ui = ui;
            Reign.StreamManager.LoadFileDialog(Reign.FolderLocations.Pictures, new string[] { ".png", ".jpg" }, new Reign.StreamLoadedCallbackMethod(imageLoadedCallback));

        }
        private void imageLoadedCallback(System.IO.Stream stream, bool succeeded)
        {
            if (!succeeded)
            {
                if(stream!=null)
                {
                    stream.Dispose();
                }
                ui.cancelAndCloseScreen();
                return;
            }
            try
            {
                // The buffer is sized from stream.Length, so a stream that cannot report its
                // length ends in the catch.
                byte[] ImageData = new byte[stream.Length];
                int offset = 0;
                while (offset < ImageData.Length)
                {
                    // Read may return fewer bytes than asked. For a 1000-byte stream, a first read
                    // of 600 moves offset to 600 and the next asks for 400. A read of 0 before the
                    // end ends in the catch.
                    int count = stream.Read(ImageData, offset, ImageData.Length - offset);
                    if (count <= 0) throw new EndOfStreamException();
                    offset += count;
                }
                // The name always ends in .jpg, even for a picked .png.
                var tempFile = destFolder.getChild( DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".jpg", true);
                // write to file
                File.WriteAllBytes(tempFile.path, ImageData);
                //Fire event to process image
                ui.cancelAndCloseScreen();
                // The screen is already closed when the callback runs, and ui is still passed
                // along with the file.
                onItemPicked(tempFile, ui);

            }
            catch (Exception)
            {
                ui.cancelAndCloseScreen();
            }
            finally
            {
                // dispose of the stream
                if(stream!=null)
                {
                    stream.Dispose();
                }
            }
        }

        private void copyImage(byte[] data)
        {
            var tempFile = destFolder.getChild(DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".jpg", true);
            // write to file
            File.WriteAllBytes(tempFile.path, data);
        }

        private void imageSavedCallback(bool succeeded)
        {

        }


    }
}

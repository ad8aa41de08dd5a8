/*
 * Turns a downloaded sheet file into something the preview can show. PDF and PNG files go onto the
 * given queue as conversion tasks, and the preview and success callback run once the converted JPG
 * is ready. Any other file is used as it is and handled at once on the calling thread.
 */
using System;
using System.Threading;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia {
    public static class RedirectHelper {
        public static void ConvertDownloadedFile(SimpleUiScreen ui, FutureQueue<bool> conversionQueue, FileX downloadedFile, Project project, SlideContainer slideContainer, bool showPreview = true, Action<FileX> OnSucc = null, bool singleFile = true, Action<FileX> onConverted = null) {
            // One of several files gets no preview of its own; onConverted is another name for OnSucc.
            showPreview &= singleFile;
            // If both callbacks are given, OnSucc is kept and onConverted is ignored.
            OnSucc = OnSucc ?? onConverted;
            // pdf and png files are converted to jpg first
            if("pdf".Equals(downloadedFile.extension.ToLower())) {
                // The task runs on the queue, so the preview and callback are not run by this
                // method itself but when the queue gets to the task.
                conversionQueue.addTask(delegate () {
                    bool converted = false;
                    try {
                        PdfConverter.convertToJpg(downloadedFile, (FileX convertedFile) => {
                            Debug.Log("Done converting");
                            if(showPreview)
                                showNextScreen(ui, convertedFile, project, slideContainer);
                            if(OnSucc != null)
                                OnSucc(convertedFile);
                            converted = true;
                        });
                    } catch(Exception e) {
                        // Only exceptions thrown while starting the conversion are caught here and
                        // rethrown with the message added.
                        throw new Exception("failed converting pdf to jpg: " + e);
                    }

                    // Blocks the queue's task, polling every 10 ms, until the converter's callback
                    // sets the flag, so the task does not return true before the converted file
                    // has been handed on.
                    while(!converted)
						Thread.Sleep(10);

                    return true;
                });
            }else if("png".Equals(downloadedFile.extension)) {
                conversionQueue.addTask(delegate () {
                    bool converted = false;
                    try {
                        ImageConverter.convertToJpg(downloadedFile, (FileX convertedFile) => {
                            if(showPreview)
                                showNextScreen(ui, convertedFile, project, slideContainer);
                            if(OnSucc!=null)
                                OnSucc(convertedFile);
                            converted = true;
                        });
                    } catch(Exception e) {
                        throw new Exception("failed converting pdf to jpg: " + e);
                    }

                    while(!converted)
                        Thread.Sleep(10);

                    return true;
                });
            } else {
                // Example: a JPG with singleFile false gets showPreview false, so only OnSucc
                // runs, right away.
                if(showPreview)
                    showNextScreen(ui, downloadedFile, project, slideContainer);
                if(OnSucc != null)
                    OnSucc(downloadedFile);
            }
        }

        private static void showNextScreen(SimpleUiScreen ui, FileX downloadedFile, Project project, SlideContainer slideContainer) {
            // The preview screen gets the project and slide container with the file to show.
            ui.show(new SheetPreviewUI(project, slideContainer, downloadedFile));
        }
    }
}

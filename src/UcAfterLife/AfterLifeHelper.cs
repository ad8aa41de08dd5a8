using System;
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using ZentaFen;

namespace UcAfterLife
{
    /// <summary>
    /// The offline viewer's actions: download a whole project with DownloadUIScreenV2's progress,
    /// then open it in the viewer (Holobuilder).
    /// </summary>
    public static class AfterLifeHelper
    {
        // Low frame rate; SimpleUiScreen also leaves out its fades at 15 fps or less.
        public static void enableLowEnergyMode()
        {
            Application.targetFrameRate = 15;
        }

        /// <summary>
        /// Project details, then slides.json and every asset into the project folder; when all is
        /// there the server is told the download completed and the viewer opens.
        /// </summary>
        public static void downloadProjectAssets(SimpleUiScreen ui, string projId)
        {
            HoloRestHelper.downloadProjectDetailsForIdV2(projId, proj => {
                if (proj == null) {
                    TransparentOverlay.showOverlay(OnDownloadFailed);
                    return;
                }
                proj.setStatus(HoloStatus.PendingDownload);
                ProjectStatusManager.getTours();
                ProjectStatusManager.addOrReplaceProject(proj);

                var queue = new TaskQueue<bool>(HoloUploadHelper.instance(true).getDownloadScheduler());
                HoloUploadHelper.instance(false).addToDownloadQueuePool(proj, queue);
                Action closeProgress = null;
                ui.show(new DownloadUIScreenV2(proj, queue, close => closeProgress = close));
                enableLowEnergyMode();

                bool failed = false;
                Action<Exception> onError = e => MainThread.Invoke(() => {
                    if (failed) return;
                    failed = true;
                    if (e != null) Log.e("Download of project " + proj + " failed", e);
                    HoloUploadHelper.instance(false).cancelDownloadQueue(proj, true);
                    closeProgress.InvokeIfNotNull();
                    TransparentOverlay.showOverlay(OnDownloadFailed);
                });

                proj.downloadNeededSlideJson(proj, queue, ok => {
                    if (!ok) {
                        onError(null);
                        return;
                    }
                    proj.downloadFullAssetsProject(proj.getSlideContainer(), proj.getProjectFolder(), queue, onError, () => MainThread.Invoke(() => {
                        HoloRestHelper.setProjToDownloadCompleted(proj, null, e => Log.e(e));
                        closeProgress.InvokeIfNotNull();
                        openZenteRioViewer(ui, proj);
                    }));
                });
            });
        }

        public static void openZenteRioViewer(SimpleUiScreen ui, Project p)
        {
            openZenteRioViewer(ui, p, p.getProjectFolder());
        }

        // Shows the project of projectFolder (a folder or a .holo zip) in the viewer, which takes over the screen.
        public static void openZenteRioViewer(SimpleUiScreen ui, Project p, FileX projectFolder)
        {
            var viewer = Singleton.instance<Holobuilder>(true);
            viewer.ui = ui;
            ui.enabled = false;
            viewer.slideContainer = p.getSlideContainerFromFolder(projectFolder);
            viewer.showHoloProjectV2(p, projectFolder);
        }

        public static void OnDownloadFailed(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            target.addChild(f.newTextCaption("Download failed"));
            f.initTransformStretchMiddle(target.addChild(f.newText("The project could not be downloaded. Please check your internet connection and try again.")));
        }
    }
}

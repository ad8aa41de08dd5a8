/*
 * Guides the user from no connection to a linked Dropbox account, then downloads and converts the
 * floorplan files they pick into sheets of a project. createUi shows instructions, adds a WiFi
 * settings button when there is no WiFi, and starts a loop that polls for internet until it
 * succeeds and then calls linkDropbox. linkDropbox either runs the browser authorization flow
 * through an intent listener or lists folders directly, and then opens DropboxCRUDListV2 with
 * onItemsSelected as its selection callback. A single pick is downloaded if it is not cached and
 * then converted. Multiple picks are queued on the shared conversion queue, and
 * FloorplanManagerHud opens when that queue finishes. The project and slideContainer fields are
 * shared state that addNewSheetOrProject can replace when it creates a new project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections;
using CaldaDor;
using CaldaDor.UI;
using CaldaDor.DataModel;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi;
using JalmeRia;
using Boxit2;
using Boxit2.Responses;
using UcDropbox;
using CyneZo;
using ZentaFen;
using System.Threading;

namespace GalroLia.UI
{
    public class DropboxJWUI : UiScreen
    {
        /// <summary>
        /// The same progress key is used by the download and its completion handlers, so they all
        /// update one progress entry.
        /// </summary>
        static string downloadTaskName = "dropboxDownload";
        static string downloadingText = "Downloading..";

        Project project;
        SlideContainer slideContainer;
        bool allowMultiSelect;
        string iconFilePath;
        string iconFolderPath;
        string iconfolderUpPath;

        public DropboxJWUI(Project project, SlideContainer slideContainer, bool allowMultiSelect, string iconfolderUpPath, string iconFolderPath, string iconFilePath)
        {
            this.project = project;
            this.slideContainer = slideContainer;
            this.allowMultiSelect = allowMultiSelect;
            this.iconfolderUpPath = iconfolderUpPath;
            this.iconFolderPath = iconFolderPath;
            this.iconFilePath = iconFilePath;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject parent = f.newDefaultVerticalContainer(target);

            GameObject actionBar = parent.aEx_addChild(f.newActionbar(ui, "Choose A Sheet"));

            parent.aEx_addChild(f.newPlaceholder(0.2f));

            GameObject captionContainer = parent.aEx_addChild(f.newHorizontalPanel());
            captionContainer.aEx_addChild(f.newPlaceholder(0.1f));
            captionContainer.aEx_addChild(f.newTextCaption("To gain access to your DropBox please connect your smartphone to the internet.", 20, TextAnchor.MiddleCenter));
            captionContainer.aEx_addChild(f.newPlaceholder(0.1f));

            GameObject captionContainer2 = parent.aEx_addChild(f.newHorizontalPanel());
            captionContainer2.aEx_addChild(f.newPlaceholder(0.1f));
            captionContainer2.aEx_addChild(f.newTextCaption("You will then automatically be redirected to your DropBox.", 20, TextAnchor.MiddleCenter));
            captionContainer2.aEx_addChild(f.newPlaceholder(0.1f));

            parent.aEx_addChild(f.newPlaceholder(0.2f));

            GameObject buttonContainer = parent.aEx_addChild(f.newHorizontalPanel());


            // This WiFi check only decides whether to show the settings button; linking depends on
            // the separate hasInternet polling in checkInternetConnection.
            InternetConnectionHelper.hasInternetViaWifi((inetViaWifi) =>
            {
                if (!inetViaWifi)
                {
                    addWifiSettingsButton(f, buttonContainer);
                }

            }, 2.5f);


            parent.aEx_addChild(f.newPlaceholder(0.5f));

            checkInternetConnection(ui, f);

        }

        /// <summary>
        /// When the platform cannot open WiFi settings, nothing is added and the button row stays
        /// empty.
        /// </summary>
        static void addWifiSettingsButton(SimpleUiFactory f, GameObject horizontalPanel)
        {
            if (ShareHelper.isOpenWifiSettingsSupported())
            {

                horizontalPanel.aEx_addChild(f.newPlaceholder(0.1f));
                horizontalPanel.aEx_addChild(f.newButton("OPEN WIFI SETTINGS", 1f, JWConstants.white, (a) =>
               {
                   AnalyticsHelper.TrackScreenEvent("DropboxUI", "openWifiSettings");
                   ShareHelper.openWifiSettings();
               }));
                horizontalPanel.aEx_addChild(f.newPlaceholder(0.1f));
            }
        }

        /// <summary>
        /// Retries with no limit. Each round is scheduled 0.5 seconds after the previous check
        /// reported no connection, so linkDropbox runs once, on the first successful check.
        /// </summary>
        void checkInternetConnection(SimpleUiScreen ui, SimpleUiFactory f)
        {
            MainThread.getInstance().execAfterXSec(0.5f, () =>
            {

                InternetConnectionHelper.hasInternet((inetViaWifi) =>
                {
                    if (inetViaWifi)
                    {

                        linkDropbox(ui, f);

                    }
                    else
                    {
                        checkInternetConnection(ui, f);
                    }
                }, 2.5f);

            });
        }

       
        void linkDropbox(SimpleUiScreen ui, SimpleUiFactory f)
        {
            ProgressScreen.showProgress("linking dropbox", 0);

            ProgressScreen.showProgress("linking dropbox", 50);


            // Authorization is needed when the client is not authorized or has no email address.
            // Otherwise the folder list is fetched directly in the else branch.
            if (!DropBoxClientV2.getInstance().IsAuthorized || DropBoxClientV2.getEmailAddr() == null)
            {
                IntentFilter.instance(); //need this

                // The listener is registered before Authorize is called so that the browser's
                // callback intent is caught. On success the listener and its handler object are
                // removed before folders are listed.
                EventBus.AddEventListener<string>(LoginCallbackIntentHandler.instance(true), "OnIntentFilter", (intent) =>
                {

                    DropBoxClientV2.handleBrowserCallbackResponseIntent(intent, () =>
                    {
                        EventBus.RemoveAllEventListeners(LoginCallbackIntentHandler.instance(true));

                        LoginCallbackIntentHandler.instance(true).aEx_destroyGameObject(true);

                        DropBoxClientV2.GetFolderList(null, (contents) =>
                        {
                            ProgressScreen.showProgress("linking dropbox", 100);

                            // Unlike the already-authorized path, this path opens the list without
                            // first calling saveAndCloseScreen.
                            ui.show(new DropboxCRUDListV2(null, contents, allowMultiSelect, iconfolderUpPath, iconFolderPath, iconFilePath,
                            (thisUI, pairs) =>
                            {
                                return onItemsSelected((SimpleUiScreen)thisUI, pairs);
                            }, JWConstants.jobWalkFloorplanValidType));

                        });
                    }, (err) =>
                    {
                        // On an authorization error the progress is driven to 100 so that the
                        // "linking dropbox" progress ends, and no list is shown.
                        Log.e("error handling intent for dropbox is caused by " + err);
                        ProgressScreen.showProgress("linking dropbox", 100);
                    });
                });

                DropBoxClientV2.getInstance().Authorize();

            }
            else
            {

                DropBoxClientV2.GetFolderList(null, (contents) =>
                {
                    ProgressScreen.showProgress("linking dropbox", 100);
                    ui.saveAndCloseScreen();

                    ui.show(new DropboxCRUDListV2(null, contents, allowMultiSelect, iconfolderUpPath, iconFolderPath, iconFilePath,
                   (thisUI, pairs) =>
                   {
                       return onItemsSelected((SimpleUiScreen)thisUI, pairs);
                   }, JWConstants.jobWalkFloorplanValidType));
                });

            }
        }
                  
        /// <summary>
        /// Returns false for null input or for a single pick with an unsupported extension.
        /// Example: one cached .pdf skips the download and is converted at once under the
        /// "pdfConverter" progress key. The single-pick callbacks only update progress and do not
        /// call addNewSheetOrProject. Two or more picks go to downloadEachItemV2.
        /// </summary>
        bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<DropboxListItemV2, bool>> dropboxItemsSelected)
        {

            if (dropboxItemsSelected == null)
            {
                return false;
            }

            var itemList = dropboxItemsSelected.ToList();

            if (itemList.Count == 1)
            {
                // The cache keeps the Dropbox folders, so same-named files in different folders
                // have their own cache entries.
                FileX targetFile = new FileX(LoadProjectExtension.getTempFileCacheFolder(), itemList.First().first.metaData.path_lower, true);

                // The extension must be in jobWalkFloorplanValidType, which is also the filter
                // passed to the list screen.
                if (JWConstants.jobWalkFloorplanValidType.ContainsUsingToLower(targetFile.extension))
                {
                    FutureQueue<bool> conversionQueue = HoloUploadHelper.instance().getConversionQueue();
                    string taskName = "pdfConverter";

                    // A cached copy in the temp folder is reused; only a missing file is
                    // downloaded.
                    if (!targetFile.exists)
                    {
                        downloadFileFromDropBoxV2(ui, itemList.First().first.metaData, targetFile, project, slideContainer, (downloadedPath) =>
                        {
                            RedirectHelper.ConvertDownloadedFile(ui, conversionQueue, new FileX(downloadedPath, true), project, slideContainer, true, (convertedFile) =>
                            {
                                ProgressScreen.showProgress(downloadTaskName, 100, true, downloadingText);
                            });

                            // In this branch the queue is started from inside the download
                            // callback, so conversion begins only after the file exists.
                            conversionQueue.start();
                        });

                    }
                    else
                    {
                        ProgressScreen.showProgress(taskName, 0, true, "Please wait...");

                        RedirectHelper.ConvertDownloadedFile(ui, conversionQueue, targetFile, project, slideContainer, true, (convertedFile) =>
                        {
                            ProgressScreen.showProgress(taskName, 100, true, "Please wait...");
                        });

                        conversionQueue.start();
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                SimpleUiFactory f = Singleton.instance<SimpleUiFactory>();
                return downloadEachItemV2(ui, f, itemList);
            }
        }

        /// <summary>
        /// For each valid item that is not cached, a queue task is added that starts the download
        /// and then blocks its own thread, polling every 10 ms, until the download callback sets
        /// downloaded. Cached valid items go to conversion at once. Returns false only for a null
        /// or empty list.
        /// </summary>
        bool downloadEachItemV2(SimpleUiScreen ui, SimpleUiFactory f, List<Pair<DropboxListItemV2, bool>> itemList)
        {

            if (itemList.isNullOrEmpty())
            {
                return false;
            }

            FutureQueue<bool> conversionQueue = HoloUploadHelper.instance().getConversionQueue();

            itemList.ForEach((item) =>
            {

                string filePath = item.first.metaData.path_lower;
                FileX targetFile = new FileX(LoadProjectExtension.getTempFileCacheFolder(), filePath, true);

                if (JWConstants.jobWalkFloorplanValidType.ContainsUsingToLower(targetFile.extension))
                {

                    if (!targetFile.exists)
                    {


                        // The task returns true only after the download callback has run and
                        // conversion has been requested with the same queue.
                        conversionQueue.addTask(() =>
                        {

                            bool downloaded = false;

                            downloadFileFromDropBoxV2(ui, item.first.metaData, targetFile, project, slideContainer, (downloadedFile) =>
                            {
                                downloaded = true;
                                FileX downloadedHoloFile = new FileX(downloadedFile, true);

                                convertFileIfNeeded(ui, conversionQueue, downloadedHoloFile);

                            });

                            while (!downloaded)
                            {
                                System.Threading.Thread.Sleep(10);
                            }

                            return true;

                        });
                    }
                    else
                    {
                        convertFileIfNeeded(ui, conversionQueue, targetFile);
                    }
                }
                else
                {

                    // An unsupported file shows a warning dialog and is skipped; the remaining
                    // items are still processed and the method still returns true.
                    DialogBoxOverlay.showOverlay(newWarningDialog, "Ok", null, "Cancel");
                    Debug.LogWarning("Wrong file type picked by user: " + targetFile.extension);
                }
            });

            // This is assigned after all tasks are added and before start, so the handler is in
            // place when the last task finishes; it ends the download progress and opens
            // FloorplanManagerHud.
            conversionQueue.OnFinishedLastTask = () =>
            {
                ProgressScreen.showProgress(downloadTaskName, 100, true, downloadingText);
                ui.show(new FloorplanManagerHud(project, slideContainer, false, 0d), false);
            };

            conversionQueue.start();

            return true;
        }

        /// <summary>
        /// Uses false for the flag that the single-pick path passes as true, and routes the
        /// converted file into addNewSheetOrProject.
        /// </summary>
        private void convertFileIfNeeded(SimpleUiScreen ui, FutureQueue<bool> conversionQueue, FileX targetFile)
        {
            RedirectHelper.ConvertDownloadedFile(ui, conversionQueue, targetFile, project, slideContainer, false, (convertedFile) =>
            {
                addNewSheetOrProject(convertedFile);
            });
        }

        /// <summary>
        /// With slideContainer null, newProject replaces both fields through out parameters, so
        /// later files in the same batch go to addAdditionalSheet on that new project. Each sheet
        /// is named after the converted file.
        /// </summary>
        void addNewSheetOrProject(FileX convertedFile)
        {

            if (this.slideContainer == null)
            {
                //get or create new project
                TourManager.newProject(convertedFile, out this.project, out this.slideContainer, convertedFile.getFileName());

            }
            else
            {
                //add sheet to existing project
                TourManager.addAdditionalSheet(convertedFile, this.project, this.slideContainer, convertedFile.getFileName());
            }
        }



        static void newWarningDialog(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            target.aEx_addChild(f.newWarningText("Supported image file: .jpeg, .jpg, .pdf", -1f, TextAnchor.MiddleCenter));
        }

        /// <summary>
        /// The success callback passes the downloaded path on. On error only progress and a log
        /// entry happen, and downloadedFilePath is never called.
        /// </summary>
        static void downloadFileFromDropBoxV2(SimpleUiScreen ui, Metadata pickedFile, FileX targetFile, Project project, SlideContainer slideContainer, Action<string> downloadedFilePath)
        {
            ProgressScreen.showProgress(downloadTaskName, 0, true, downloadingText);

            DropBoxClientV2.downloadFile(pickedFile, targetFile.getFullPath(), (requestID, path) =>
            {
                downloadedFilePath(path);

            }, (requestID, progress) =>
            {
                // Download progress fills only 0–80 of the bar. For example, progress 0.5 becomes
                // (int)(0.5 * 80) = 40, and the completion handlers later set it to 100.
                ProgressScreen.showProgress(downloadTaskName, (int)(progress * 80), true, downloadingText);

            }, (requestID, path) =>
            {
                ProgressScreen.showProgress(downloadTaskName, 100, true, downloadingText);

                Debug.LogError("Error downloading data " + path);

            });
        }



    }
}

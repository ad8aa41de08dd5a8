/*
 * Connects to Google Drive, lets the user pick files, downloads them into a temp cache folder and
 * hands them to the conversion queue, which turns them into sheets of a project. createUi first
 * checks for Wi-Fi; without it, it shows a notice and a settings button, then polls until any
 * internet is found before linking. linkGoogleDrive logs in when needed and opens a file list
 * whose selection callback is onGDriveItemSelected. One selected file is converted directly;
 * several go through downloadEachItem, which queues one task per file and opens the floorplan
 * manager after the last task. The project and slideContainer fields are shared by all steps and
 * may be replaced by addNewSheetOrProject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyneZo;
using UcGoogleDrive.UI;
using UcGoogleDrive.Util;
using ZentaFen;
using CaldaDor.DataModel;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;

namespace GalroLia
{
	class GoogleDriveJWUi : UiScreen
	{
		GameObject pleaseWaitGO;
		private string processingText = "Processing data from GoogleDrive..";
		private string downloadingText = "Downloading..";
		/// <summary>
		/// Each step reports 0 and later 100 under one of these names, so the start and end updates
		/// of one step use the same task name.
		/// </summary>
		private const string downloadingTaskName = "gdrive downloading";
		private const string processingTaskName = "gdrive processing";

		/// <summary>
		/// Passed to every conversion; when slideContainer is null, addNewSheetOrProject fills both
		/// fields through out parameters.
		/// </summary>
		private Project project = null;
		private SlideContainer slideContainer = null;
		bool allowMultiSelect;

		public GoogleDriveJWUi( Project project, SlideContainer slideContainer, bool allowMultiSelect )
		{
			this.project = project;
			this.slideContainer = slideContainer;
			this.allowMultiSelect = allowMultiSelect;
		}
		
		/// <summary>
		/// Registers the login-cancel listener before anything else, so a cancel from the root
		/// Drive UI closes this screen even while the Wi-Fi check is pending.
		/// </summary>
		public void createUi( SimpleUiScreen ui, SimpleUiFactory f, GameObject target )
		{
			// add action when root GoogleDriveUI sent event
			EventBus.AddEventListener( target, "GoogleDriveLoginCancel", () => ui.cancelAndCloseScreen() );

			// default vertical container
			GameObject containerI = f.newDefaultVerticalContainer( target );

			// Actionbar
			GameObject actionbarI = containerI.aEx_addChild( f.newActionbar( ui, "Choose A Sheet" ,titlePos: TextAnchor.MiddleLeft ) );
			GameObject placeholder1I = containerI.aEx_addChild( f.newPlaceholder( 0.2f ) );

			pleaseWaitGO = f.newTextCaption( JWConstants.GDrive_waitConnectGDrive );
			containerI.aEx_addChild( pleaseWaitGO );
			// The check is given 2.5 seconds; with Wi-Fi the screen links at once, otherwise it
			// builds the no-Wi-Fi notice and starts polling.
			InternetConnectionHelper.hasInternetViaWifi(inetViaWifi => {
				if( !inetViaWifi ) {
					pleaseWaitGO.aEx_SetActive( false );
					GameObject noWifiTextGO = f.newTextCaption( JWConstants.GDrive_waitInternetInfo, height: 20 );
					UIHelperClass.addRowOnVerticalPanel( f, containerI, noWifiTextGO );
					containerI.aEx_addChild( f.newPlaceholder( 0.2f ) );

					GameObject horizontalPanel1I = containerI.aEx_addChild( f.newHorizontalPanel( TextAnchor.MiddleCenter ) );
					addWifiSettingsButton( f, horizontalPanel1I );

					waitForInetToLinkToGdrive( ui, f, target );
					return;
				}
				linkGoogleDrive( ui, f, target );
			}, seconds: 2.5f );

			return;
		}

		/// <summary>
		/// Adds nothing when the platform can't open Wi-Fi settings, leaving the horizontal panel
		/// empty.
		/// </summary>
		static void addWifiSettingsButton( SimpleUiFactory f, GameObject horizontalPanel )
		{
			if( ShareHelper.isOpenWifiSettingsSupported() ) {
				horizontalPanel.aEx_addChild( f.newPlaceholder( 0.1f ) );
				horizontalPanel.aEx_addChild( f.newButton( "OPEN WIFI SETTINGS",1f,JWConstants.accentColor, _ => {
					AnalyticsHelper.TrackScreenEvent( "GoogleDriveUI", "openWifiSettings" );
					ShareHelper.openWifiSettings();
				} ) );
				horizontalPanel.aEx_addChild( f.newPlaceholder( 0.1f ) );
			}
		}

		/// <summary>
		/// Waits half a second, then checks for any connection (not only Wi-Fi); on failure it
		/// schedules itself again, so it keeps retrying until a check succeeds and then links once.
		/// </summary>
		void waitForInetToLinkToGdrive( SimpleUiScreen ui, SimpleUiFactory f, GameObject target )
		{
			MainThread.getInstance().execAfterXSec( 0.5f, () => {
				InternetConnectionHelper.hasInternet( hasInet => {
					if( hasInet ) {
						linkGoogleDrive( ui, f, target );
					}
					else {
						waitForInetToLinkToGdrive( ui, f, target );
					}
				}, seconds: 2.5f );
			} );
		}

		/// <summary>
		/// When a session already exists the login is skipped; on login failure a toast shows the
		/// error and the screen is closed instead of opening the list.
		/// </summary>
		void linkGoogleDrive( SimpleUiScreen ui, SimpleUiFactory f, GameObject target )
		{
			GoogleDriveClient gdc = GoogleDriveClient.instance( true );
			if( !gdc.isLoggedIn() ) {

				// start activity for result logIn
				gdc.logInToGoogleDrive( user => {
					onGdFileSelectedV2( ui, f, target);
				}, (errMsg) => {
					Debug.LogError( "failed to connect to GoogleDrive" );
					SimpleUi.UI.Toast.show( "Can't connect to GoogleDrive: " + errMsg, 16, 1.5f );
					ui.cancelAndCloseScreen();
				} );
				return;
			}
			else { // skip GD logIn
				// open GDriveUi
				onGdFileSelectedV2( ui, f, target );
			}
		}

		/// <summary>
		/// getCurrentFolder returns a new empty model on each call, so the list always starts from
		/// the same folder; the root branch asks for the children of the "root" ID.
		/// </summary>
		void onGdFileSelectedV2( SimpleUiScreen ui, SimpleUiFactory f, GameObject target )
		{
			if( getCurrentFolder().isRoot() ) { 
				GoogleDriveClient.instance( true).getChildrenListFromID( "root", allItems => {
					ui.show( new GoogleDriveCRUDList(
						allItems,
						getCurrentFolder(),
						allowMultiSelect,
						onGDriveItemSelected,
						JWConstants.jobWalkFloorplanValidType
						),
						false );
				} );
			}
			else {
				GoogleDriveClient.instance( true ).getItemsList( getCurrentFolder(), allItems => {
					ui.show( new GoogleDriveCRUDList(
						allItems,
						getCurrentFolder(),
						allowMultiSelect,
						onGDriveItemSelected,
						JWConstants.jobWalkFloorplanValidType
						),
						false );
				} );
			}
		}

		/// <summary>
		/// Returns false for a null selection or a single unsupported file, true otherwise; with
		/// two or more items the result comes from downloadEachItem.
		/// </summary>
		bool onGDriveItemSelected( SimpleUiScreen ui, IEnumerable<Pair<GDriveListItem, bool>> itemsSelected )
		{
			if( itemsSelected == null )
				return false;
			List<Pair<GDriveListItem, bool>> selectedItemList = itemsSelected.ToList(); ///files the user had selected

			if( selectedItemList.Count == 1 ) { // only 1 item selected
				string assetName = Path.GetFileName( selectedItemList.First().first.model.Title ); // get the name of selected asset

				FileX targetFile = new FileX( LoadProjectExtension.getTempFileCacheFolder(), assetName, false );
				// A title without an extension gets the drive's FileExtension appended, e.g. title
				// "plan" with FileExtension "pdf" gives "plan.pdf".
				if( targetFile.extension.Equals( string.Empty ) ) { // google file has no extension
					targetFile = new FileX( LoadProjectExtension.getTempFileCacheFolder(), Path.GetFileName( assetName + '.' + selectedItemList.First().first.model.FileExtension ), false );
				}

				if( JWConstants.jobWalkFloorplanValidType.ContainsUsingToLower( targetFile.extension ) ) { // check file supported
																										   // download selected gd asset
					if( !targetFile.exists ) {
						ProgressScreen.showProgress( downloadingTaskName, 0, true, downloadingText ); // show downloading progressbar

						GoogleDriveClient.instance( true ).downloadFileFromGD( selectedItemList.First().first.model, data => { // get raw data

							ProgressScreen.showProgress( downloadingTaskName, 100, true, downloadingText );

							// Conversion starts only if the bytes were written; otherwise the
							// download progress stays at 100 and nothing else happens.
							if( FileX.WriteAllBytes( targetFile.path, data ) ) {

								FutureQueue<bool> conversionQueue = HoloUploadHelper.instance( true ).getConversionQueue();

								RedirectHelper.ConvertDownloadedFile( ui, conversionQueue, targetFile, project,
									slideContainer,
									singleFile: true );

								conversionQueue.start();
							}
						} );
					}
					else { // file exist in cache
						FutureQueue<bool> conversionQueue = HoloUploadHelper.instance( true ).getConversionQueue();

						RedirectHelper.ConvertDownloadedFile( ui, conversionQueue, targetFile, project,
							slideContainer,
							singleFile: true );

						conversionQueue.start();
					}
					return true;
				}
				return false;// not a job walk valid file
			}
			else {
				return downloadEachItem( ui, selectedItemList );
			}
		}


		/// <summary>
		/// Shows processing at 0, queues the conversion with singleFile false and reports 100 from
		/// the converted callback, which then forwards the converted file to onConverted.
		/// </summary>
		void convertFileIfNeeded( SimpleUiScreen ui, FileX targetFile, Action<FileX> onConverted = null)
		{
			FutureQueue<bool> cqueue = HoloUploadHelper.instance( true ).getConversionQueue();
			ProgressScreen.showProgress( processingTaskName, 0, true, processingText ); // show loading for processing downloaded file

			RedirectHelper.ConvertDownloadedFile( ui, cqueue, targetFile, project,
				slideContainer,
				singleFile: false,
				onConverted: convertedFile => { // this is for pdf, because only 1 file gonna be converted and added
					ProgressScreen.showProgress( processingTaskName, 100, true, processingText );
					if( onConverted != null ) {
						onConverted( convertedFile );
					}
				});
			cqueue.start();
		}

		/// <summary>
		/// The first queued task shows the "Please wait..." progress, so it runs before any
		/// download task added in the loop.
		/// </summary>
		bool downloadEachItem( SimpleUiScreen ui, List<Pair<GDriveListItem, bool>> itemList )
		{
			FutureQueue<bool> conversionQueue = HoloUploadHelper.instance( true ).getConversionQueue();

			String taskName = "pdfConverter";
			conversionQueue.addTask( () => {
				ProgressScreen.showProgress( taskName, 0, true, "Please wait..." );
				return true;
			});

			itemList.ForEach( item => {
				// download the asset

				GoogleDrive.File selectedFile = item.first.model;
				// As in the single-file path, the drive's FileExtension is appended when the title
				// has none, and the supported-type check uses the drive's FileExtension field.
				FileX targetFile = new FileX( LoadProjectExtension.getTempFileCacheFolder(), Path.GetFileName( selectedFile.Title ), false );
				if( targetFile.extension.Equals( string.Empty ) ) { // google file has no extension
					targetFile = new FileX( LoadProjectExtension.getTempFileCacheFolder(), Path.GetFileName( selectedFile.Title + '.' + selectedFile.FileExtension ), false );
				}

				// check file supported
				if( JWConstants.jobWalkFloorplanValidType.ContainsUsingToLower( selectedFile.FileExtension ) ) { 
					if( !targetFile.exists ) {
						// The task blocks by sleeping in 100 ms steps until the download callback
						// sets doneDownload, which keeps the queue from moving on before the file
						// is written; if the callback never fires, this task never returns.
						conversionQueue.addTask( () => {
							bool doneDownload = false;
							ProgressScreen.showProgress( downloadingTaskName, 0, true, downloadingText ); // show downloading progressbar
							GoogleDriveClient.instance( true ).downloadFileFromGD( selectedFile, data => { // get raw data

								ProgressScreen.showProgress( downloadingTaskName, 100, true, downloadingText );

								FileX.WriteAllBytes( targetFile.path, data );

								// Queues the conversion on the same queue and calls start again
								// while this task is still running.
								convertFileIfNeeded( ui, targetFile, convertedFile => {
									addNewSheetOrProject( convertedFile );
								} );
								doneDownload = true;
							} );
							while( !doneDownload ) { // hack to make the await
								Thread.Sleep( 100 );
							}
							return true;
						} );
						// end downloading done
					}
					else { // file exist in cache
						// Cached files are queued for conversion during the loop, directly behind
						// the tasks added so far.
						convertFileIfNeeded( ui, targetFile, convertedFile => {
							addNewSheetOrProject( convertedFile );
						} );
					}
				}
				else {
					// Unsupported files only show the warning overlay and are skipped; the loop
					// goes on with the rest.
					SimpleUiFactory f = Singleton.instance<SimpleUiFactory>();
					DialogBoxOverlay.showOverlay( newWarningDialog );
				}
			} );

			// Opens the floorplan manager with the current fields, which addNewSheetOrProject may
			// have replaced during conversion.
			conversionQueue.OnFinishedLastTask = () => { // when all download is done
				ProgressScreen.showProgress( taskName, 100, true, "Please wait..." );
				ui.show( new FloorplanManagerHud( project, this.slideContainer ), false ); // show floorplan manager
			};
			conversionQueue.start();

			// Returns true even when every selected item was unsupported.
			return true;
		}

		/// <summary>
		/// The first converted file creates a new project when no container exists; once newProject
		/// has set slideContainer, later files are added as extra sheets.
		/// </summary>
		void addNewSheetOrProject( FileX convertedFile )
		{
			if( slideContainer == null ) {
				TourManager.newProject( convertedFile, out project, out slideContainer, convertedFile.getFileName() );
			}
			else {
				TourManager.addAdditionalSheet( convertedFile, project, slideContainer, convertedFile.getFileName() );
			}
		}

		GoogleDrive.File getCurrentFolder()
		{
			return new GoogleDrive.File( new JsonGoogleDataModel() );
		}
		
		/// <summary>
		/// Content builder passed to the overlay; it adds the list of supported image types to the
		/// dialog target.
		/// </summary>
		static void newWarningDialog( SimpleUiScreen ui, SimpleUiFactory f, GameObject target ) {
			target.aEx_addChild( f.newWarningText( "Supported image file: .jpeg, .jpg, .pdf" ) );
		}
	}
}

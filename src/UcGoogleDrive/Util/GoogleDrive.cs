using CaldaDor.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;


namespace UcGoogleDrive.Util
{
	/// <summary>
	/// Mirrors the JSON field names of a Drive file or file-list response, so field names must
	/// match the JSON keys exactly. items is filled for list responses, and error,
	/// error_description and respError for failures.
	/// </summary>
	[System.Serializable]
	public class JsonGoogleDataModel
	{
		public List<JsonGoogleDataModel> items;
		public string id;
		public string title;
		public string mimeType;
		public List<ParentFolder> parents;
		public string description;
		public string date;
		public int count;
		public string error;
		public string error_description;
		public ResponseError respError;
		public string thumbnailLink;
		public string downloadUrl;
		public string md5Checksum;
		public string fileSize;
		public string fileExtension;
		/// <summary>
		/// This is a DateTime rather than a string, so it only gets a value if the deserializer in
		/// use can parse dates.
		/// </summary>
		public DateTime modifiedDate;
	}

	[System.Serializable]
	public class ResponseError
	{
		public int code;
		public string message;
		public string error;
		public string error_description;
	}

	/// <summary>
	/// Token response fields. refresh_token is stored to get new access tokens after expires_in
	/// seconds pass.
	/// </summary>
	[System.Serializable]
	public class TokenDataModel
	{
		public string error;							// InvalidScope, InvalidArgument, AccessDeniedOrCanceled
		public string error_description;				// Requested client not authorized.
		public string audience;
		public string scope;
		public string user_id;
		public int expires_in;							// time to expire from issued_to (sec)
		public string email;                            // real email (not google+)
		public string token_type;						// "Bearer"
		public string refresh_token;					// long live
		public string access_token;
	}



	/// <summary>
	/// Unlike its neighbours, this class has no [Serializable], so serializers that require the
	/// attribute will not fill it.
	/// </summary>
	public class GoogleDataModel
	{
		public List<FileResourceGD> items;
	}

	[System.Serializable]
	public class FileResourceGD
	{
		public string id;								// item ID
		public string title;							// title
		public string mimeType;							// folder / others etc
		public List<ParentFolder> parents;
		public string thumbnailLink;
		public string downloadUrl;
		public string md5Checksum;
		public string fileSize;
		public string fileExtension;
	}

	[System.Serializable]
	public class GDChildrenDataModel
	{
		public List<GDChildItem> items;
	}

	/// <summary>
	/// A child entry carries only an id and a link, so a separate metadata request is needed per
	/// child to get a title or type.
	/// </summary>
	[System.Serializable]
	public class GDChildItem
	{
		public string id;
		public string childLink;
	}
}


namespace Obsolete
{
	/// <summary>
	/// The true flag makes any use of this class a compile error. The code is kept only for
	/// reference.
	/// </summary>
	[System.Obsolete("use SyncExtensionsV2.downloadSelectedAssetsProject instead", true)]
	static class OldSyncExtensions
	{
		/// <summary>
		/// This function will download the zip archive of the project at the
		/// specified URL and then open the zip file and save / download each
		/// slide assets if referenced
		/// </summary>
		/// <param name="datasetUrl">The weblink to the project.json file</param>
		/// <param name="cachedHolosFolder">The local path to store the json files</param>
		[System.Obsolete("use project.downloadSelectedAssetsProject instead", true)]
		public static bool downloadAllHoloAssetsFromWeb(this CaldaDor.DataModel.Project p, FileX cachedHolosFolder, CaldaDor.DataModel.HoloConfig config, Action<bool> onProjectLoaded = null)
		{
			//in theory we could now remove the zip folder since we got all data needed here :)
			//but i guess this is cleaner as it keeps the holo id as a dir that allows for easy removal
			//but allows multiple holos in one cache dir
			FileX targetProjectFolder = getFolderForProject(p, cachedHolosFolder);

			return downloadAllHoloAssetsToProjectFolder(p, targetProjectFolder, config, onProjectLoaded);
		}

		static FileX getFolderForProject(CaldaDor.DataModel.Project p, FileX cachedHolosFolder)
		{
			// The project id becomes the cache folder name, so several projects can share one
			// cache directory and each can be removed on its own.
			return new FileX(cachedHolosFolder, string.Empty + p.id, false);
		}

		private static bool downloadAllHoloAssetsToProjectFolder(this CaldaDor.DataModel.Project p, FileX targetProjectFolder, CaldaDor.DataModel.HoloConfig config, Action<bool> onProjectLoaded = null)
		{
			// The zip is downloaded into the parent of the project folder and then unpacked into
			// the project folder.
			return p.downloadZippedSlideContainerFile(targetProjectFolder.parentDir, delegate (FileX holoZipFile) { p.downloadHoloProjContent(onProjectLoaded, holoZipFile, targetProjectFolder, config); });
		}

		private static void downloadHoloProjContent(this CaldaDor.DataModel.Project holo, Action<bool> onProjectLoaded, FileX holoFilePath, FileX targetProjectFolder, CaldaDor.DataModel.HoloConfig config)
		{

			//check if zip was downloaded correctly
			ZipHelper.unzipAsync(holoFilePath, targetProjectFolder, delegate (IFuture<FileX> a)
			{
				// slides.json must exist at the top of the unpacked folder. Without it the load
				// reports false and stops.
				FileX f = new FileX(targetProjectFolder, "/slides.json", true);
				if (targetProjectFolder.exists == false || f.exists == false)
				{
					Debug.LogError("Holo Folder or slides.json not found!");
					if (onProjectLoaded != null) { onProjectLoaded.Invoke(false); }
					return;
				}

				holo.saveProjectToJson(targetProjectFolder);
				SlideContainer holoSlides = f.loadJsonFile<SlideContainer>();
				//custom patch: this ensures that we have a copy from the DATA config formats, independend of the specification (which changes over time)
				holoSlides.updateToLatestDatamodel(holo);

				if (holoSlides != null)
				{
					downloadAllSLides(holo, onProjectLoaded, targetProjectFolder, config, holoSlides);
				}
				else
				{
					if (onProjectLoaded != null) { onProjectLoaded.Invoke(false); }
				}
			});
		}

		private static void downloadAllSLides(CaldaDor.DataModel.Project holo, Action<bool> onProjectLoaded, FileX targetProjectFolder, CaldaDor.DataModel.HoloConfig config, SlideContainer holoSlides)
		{
			// The previous container is cleared before being replaced, so anything still holding
			// the old one sees null slides instead of stale data.
			setInvalid(holo._jwSlideContainer);
			holo._jwSlideContainer = holoSlides;

			//download all model paths for all slides
			string progressId = "downloadHoloPlusAssetsFromWebFor" + holo.name;
			ProgressScreen.showProgress(progressId, 0);

			for (int i = 0; i < holoSlides.slides.Count; i++)
			{
				// Integer division gives progress values from 0 up to below 100, for example 3 of
				// 4 slides gives 75. The final 100 is sent after the loop.
				ProgressScreen.showProgress(progressId, (i * 100 / holoSlides.slides.Count));
				Slide slide = holoSlides.slides[i];
				slide.downloadAllSlideAssets(targetProjectFolder, config);
			}

			ProgressScreen.showProgress(progressId, 100);

			//handle floorplan slides
			List<Slide> floorplanSlides = holoSlides.getFloorplanSlides();

			if (floorplanSlides.isNullOrEmpty() == false)
			{
				foreach (Slide slide in floorplanSlides)
				{
					// onProjectLoaded(true) runs once per floorplan download, so with several
					// floorplan slides the callback fires several times, and the project JSON is
					// saved each time.
					LoadProjectExtension.downloadFloorplan(slide.floorplanDetails, targetProjectFolder, delegate (FileX downloadedFloorplan) {

						holo.saveProjectToJson(targetProjectFolder);
						if (onProjectLoaded != null) { onProjectLoaded.Invoke(true); }
					});
				}
			}
			else
			{
				if (onProjectLoaded != null) { onProjectLoaded.Invoke(true); }
			}
		}

		static bool setInvalid(SlideContainer self)
		{
			if (self == null) return false;

			self.containerFileName = null;
			self.slides = null;
			self.floorplan = null;
			return true;
		}

		static bool downloadAllSlideAssets(this Slide slide, FileX targetProjectFolder, CaldaDor.DataModel.HoloConfig config)
		{
			// show is cleared on the shared config before the null check, so it stays false for
			// every later slide too.
			config.show = false;
			if (slide == null)
			{
				Debug.LogError("Passed slide was null, cant show slide");
				return false;
			}

			slide.loadSlide(config, targetProjectFolder);
			return true;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using UcGoogleDrive.Util;

namespace GoogleDrive
{
	// A Drive file or folder as the lists show it; Parents holds the parent ids (empty for the root).
	public class File
	{
		public const string FolderMimeType = "application/vnd.google-apps.folder";

		public string ID;
		public string Title;
		public bool IsFolder;
		public List<string> Parents;
		public DateTime ModifiedDate;
		public string FileExtension;
		public string DownloadUrl;

		public File(JsonGoogleDataModel m)
		{
			ID = m.id;
			Title = m.title;
			IsFolder = FolderMimeType.Equals(m.mimeType);
			Parents = m.parents == null ? new List<string>() : m.parents.Select(p => p.id).ToList();
			ModifiedDate = m.modifiedDate;
			FileExtension = m.fileExtension;
			DownloadUrl = m.downloadUrl;
		}
	}
}

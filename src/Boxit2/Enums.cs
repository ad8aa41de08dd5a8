namespace Boxit2.Requests {
	// Values as the Dropbox API v2 names them (files/get_thumbnail).
	public enum ThumbnailFormatEnum { jpeg, png }

	public enum ThumbnailSizeEnum { w32h32, w64h64, w128h128, w640h480, w1024h768 }
}

namespace Boxit2.Complex_Requests {
	// What syncing one SyncMap did.
	public enum SyncResultEnum { Downloaded, Uploaded, Unchanged }
}

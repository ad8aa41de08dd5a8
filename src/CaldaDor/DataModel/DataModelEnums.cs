namespace CaldaDor.DataModel
{
    // Sync state of a project on this device; stored in projectDescr.json by name.
    public enum HoloStatus
    {
        TOUR_STATUS_INIT,
        TOUR_STATUS_COPYING,
        PENDING_UPLOAD,
        TOUR_STATUS_UPLOADING,
        TOUR_STATUS_FINISHED,
        Synced,
        HasOnlineChanges,
        Downloading,
        UPLOAD_FAILURE,
        IsNotFullyDownloaded,
        PendingDownload,
        Merging,
        PendingMerge
    }

    // Outcome of a three-way decision between the local, base and online value.
    public enum MergeRes
    {
        noChange,
        onlineUsed,
        localUsed,
        conflict
    }
}

// Events that the native tracker reports per frame (0 is an empty slot; 6 is "marker found", 14 "marker triangulated").
namespace BrisaLio {
    public enum BitTrackerEvents {
        NEWKEYFRAME = 1,
        ODOMETRY_TRACKING_LOST = 2,
        SAVING_CLOUD_ON_PROGRESS = 3,
        SAVING_CLOUD_FAILED = 4,
        CLOUD_SAVED = 5,
        RECONSTUCTION_FAILED = 7,
        MESH_READY = 8,
        CLOUD_POINTS_ADDED = 9
    }
}

/* Stand-in for the native tracking and reconstruction library "Reconstruction-osx": it tracks nothing, finds no markers and builds no keyframes, clouds or meshes. */
#include <stdlib.h>
#include <string.h>

typedef void (*debug_fn)(const char *);
static debug_fn debug_log;
static int slam_enabled;

void SetDebugFunction(void *fn) {
    debug_log = (debug_fn)fn;
    if (debug_log) debug_log("Reconstruction stand-in: no tracking, no markers, no keyframes");
}

int native_test(void) { return 1; }

/* Camera at the origin, not rotated; no events. */
void native_trackFrame(unsigned char *frame, int height, int width, float *pose, int *events, int markerId,
                       int channels, int encoded, int flip, int showImage, float *sensorRotation) {
    for (int i = 0; i < 7; i++) pose[i] = 0;
    pose[6] = 1;
    memset(events, 0, 42 * sizeof(int));
}

void native_getLasKFPose(float *pose) {
    for (int i = 0; i < 7; i++) pose[i] = 0;
    pose[6] = 1;
}

void native_getMeshVerticesSize(float *meshSize, float *indicesSize, float *verticesSize) {
    *meshSize = 0; *indicesSize = 0; *verticesSize = 0;
}

void native_doSlam(int doSlam) { slam_enabled = doSlam; }
int native_isSlamEnabled(void) { return slam_enabled; }

/* The caller frees the returned string. */
char *native_getErrorCatch(void) { return strdup(""); }

int native_getKFSize(void) { return 0; }
int native_getPointCloudSize(void) { return 0; }
int native_getDataCount(void) { return 0; }
int native_getRaySize(void) { return 0; }
int native_getVoxelTreeStatus(void) { return 0; }
int native_getMarkerTrackerPose(float *camRot, float *camPos, float *markerRot, float *markerPos, float *markerScale) { return 0; }
int native_MarkerInmarkerSpaceAndCamInOdoemtrySpace(float *camPos, float *markerRay, float *markerPos, float *camRot, float *markerRot) { return 0; }

void native_resetTrackers(void) {}
void native_setDebug(int enabled) {}
void native_addCloudMarker(const char *yamlPath, unsigned char *data, int height, int width, int channels, int encoded, int flip, int showImage) {}
void native_addCloudMarkerYaml(const char *yamlPath) {}
void native_addMarker(unsigned char *data, int height, int width, int channels, int encoded, int flip, int showImage) {}
void native_resetIntrinsicMatrix(float fx, float fy, float cx, float cy) {}
void native_resetMarkerTracker(void) {}
void native_needResetMarkerTracker(int reset) {}
void native_resetNativeWrapper(void) {}
void native_getDepthMapInVectors(float *depthMap, unsigned char *colors) {}
void native_setMarkerPoseType(int type) {}
void native_getRaysTriangulation(double *start, double *direction) {}
void native_getMarkerCenterAndTranslationAndRotationInMarkerSpace(double *center, double *translation, double *rotation) {}
void native_resizeOdometry(int reset) {}
void native_initAndResetScanner(int scannerMode, const char *scannerPath) {}
void native_setOdometryIntrinsic(float fx, float fy, float cx, float cy, int scaleFactor) {}
void native_setMarkerTrackerIntrinsic(float fx, float fy, float cx, float cy) {}
void native_savePointCloudToYaml(int buildMesh, int multiTexturing, int hideUnseenFace) {}
void native_setReconstructionSettings(int nnPoints, int samplesPerNode, int depth, float scale, float radius) {}
void native_getReconstructionSettings(float *parameters) {}
void native_getReconstructionVoxelSettings(float *parameters) {}
void native_setReconstructionVoxelSettings(int maxNrOfVoxel, int samplePerVoxel, float voxelSize) {}
void native_setTempDir(const char *path) {}
void native_getMeshVertices(float *vertices, float *indices, float *colors) {}
void native_setBuildMeshSettings(int buildMesh, int multiTexturing, int hideUnseenFace, int haveMeshColored) {}
void native_onDestroy(void) {}
void native_saveCloudMarker(void) {}

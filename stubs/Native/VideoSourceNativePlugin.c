/* Stand-in for the native camera and video plugin "VideoSourceNativePlugin": it has no camera and no video, so it starts nothing and gives no frames. */
int native_startWebCam(int cameraIdx, int width, int height) { return 0; }
int native_startVideo(const char *path, int width, int height) { return 0; }
void native_stopVideo(void) {}
void native_stopWebCam(void) {}
int native_getFrameByteArray(unsigned char *frame, int width, int height) { return 0; }

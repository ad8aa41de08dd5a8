/* Stand-in for Android's native camera library "OdometryTracker": no camera, so no frames and a size of 0 x 0. */
void native_setRGBReference(unsigned char *rgb) {}
int native_newFrameAvailable(void) { return 0; }
int native_getWidth(void) { return 0; }
int native_getHeight(void) { return 0; }

/* Stand-in for CameraDriver.DLL, the driver of the built-in camera of older instruments
 * (CameraWrapper). This machine has no such camera: Initialise and the other calls that report a
 * result fail (0), and the frame calls do nothing, so no image is ever delivered. */

int Initialise(void) { return 0; }
int AssignBitmap(void *bitmapData) { (void)bitmapData; return 0; }
int SetFormat(void) { return 0; }
void RecordImage(void) { }
void ReInitialise(void) { }
void GrabStill(void) { }
void GrabberFree(void) { }

/*
 * Draws a camera or image texture as a full-screen backdrop on a quad, sized and placed so that it
 * fills the view of the virtual camera at a chosen distance. Enabling the component loads
 * field-of-view values through WebCamSelectionHelper and the fallback fields, builds the quad and
 * sets an unlit shader. Handing a texture to setBackgroundTexture then runs calcIntrinsics, places
 * and sizes the plane, and applies rotation and flipping. Update watches screen orientation and
 * stereo-view state and rescales the plane when either changes. The static frameWidth and
 * frameHeight are set from the latest texture and read by the intrinsics code.
 */
using System;
using System.Collections;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Rendering;

namespace GarroTra{

    [RequireComponent(typeof(MeshRenderer))]
    public class ARBackground : MonoBehaviour
    {
        /// <summary>
        /// Passed as textureType to setBackgroundTexture; applyScalingAndRotation compares against
        /// this value to use a fixed rotation per screen orientation instead of
        /// WebCamTexture.videoRotationAngle.
        /// </summary>
        public const string ANDROID_WEB_CAM_TEXTURE = "androidWebCamTexture";
        public const string NATIVE_WEB_CAM_TEXTURE = "nativeWebCamTexture";
        
        /// <summary>
        /// The -1 values mean "not yet known"; calcIntrinsics derives the focal lengths from the
        /// view angles and the texture size.
        /// </summary>
        [ReadOnly]
        public float focalLengthInPixelX = -1;
        [ReadOnly]
        public float focalLengthInPixelY = -1;
        /// <summary>
        /// Angles are in degrees; the horizontal one also sets the eye field of view through
        /// UserHead.
        /// </summary>
        [ReadOnly]
        public float horizontalViewAngle = -1;
        [ReadOnly]
        public float verticalViewAngle = -1;
        /// <summary>
        /// Resolution the camera intrinsics refer to, copied from the fallback fields on enable;
        /// fixVerticalViewAngle compares its aspect ratio with that of the texture.
        /// </summary>
        [ReadOnly]
        public float nativeFrameWidth = -1;
        [ReadOnly]
        public float nativeFrameHeight = -1;

        /// <summary>
        /// Read only when useFallbackFxFyValues is true, and then both must be above zero or
        /// loadIntrinsicsForDesktopWebcams throws.
        /// </summary>
        public float fallbackCameraFx = -1;
        public float fallbackCameraFy = -1;

        /// <summary>
        /// Copied into the live angle and frame-size fields each time the component is enabled.
        /// </summary>
        public float fallbackHorizontalViewAngle = -1;
        public float fallbackVerticalViewAngle = -1;
        public float fallbackNativeFrameWidth = -1;
        public float fallbackNativeFrameHeight = -1;

        /// <summary>
        /// Flips are made by negating the plane's scale and are ORed with the flips that the
        /// orientation table in applyDeviceRotationToBackground asks for.
        /// </summary>
        [Tooltip("Flip the background image horizontally (upside down)")]
        public bool flipHorizontal;
        [Tooltip("Flip the background image vertically")]
        public bool flipVertical;

        [Tooltip("Enable the stereo mode for the background")]
        public bool useStereoView;

        /// <summary>
        /// Null until setBackgroundTexture is called; while null, Update does not react to
        /// orientation changes.
        /// </summary>
        private Texture backgroundTexture;

        /// <summary>
        /// Both ratios are long side over short side, so they are at least 1 whatever the
        /// orientation; a 640x480 texture gives 1.333.
        /// </summary>
        private float aspOfFrames;
        private float aspOfScreen;
        /// <summary>
        /// Stereo state seen on the last Update that checked it, so a change is acted on once.
        /// </summary>
        private bool stereoViewEnabled;

        public Mode fillBackgroundMode;

        /// <summary>
        /// World-space size of the visible area at the plane's distance; written by
        /// positionBackgroundPlane and read by applyScalingAndRotation.
        /// </summary>
        private Vector2 fullScreenSize = Vector2.zero;
        public static float frameHeight { private set; get; }
        public static float frameWidth { private set; get; }
       

        /// <summary>
        /// Updated only inside updateBgBasedOnNewOrientation, after its delay.
        /// </summary>
        private ScreenOrientation oldOrientation;

        public enum Mode
        {
            /// <summary>
            /// Scales the plane so the screen is covered, cropping the part of the texture that
            /// overhangs.
            /// </summary>
            FILL_COMPLETE_SCREEN,
            /// <summary>
            /// Scales the plane so the whole texture is visible, leaving uncovered bands.
            /// </summary>
            SHOW_COMPLETE_TEXTURE,
        }

        /// <summary>
        /// Clears the focal-length fallbacks and the flag, so the angles given here are used as
        /// they are.
        /// </summary>
        public void setFovFallbackValues(float fovX, float fovY, int nativeFrameWidth, int nativeFrameHeight)
        {
            useFallbackFxFyValues = false;
            fallbackHorizontalViewAngle = fovX;
            fallbackVerticalViewAngle = fovY;
            fallbackNativeFrameWidth = nativeFrameWidth;
            fallbackNativeFrameHeight = nativeFrameHeight;
            fallbackCameraFx = -1;
            fallbackCameraFy = -1;
        }

        /// <summary>
        /// Stores focal lengths and derives the matching fallback angles through
        /// CamIntrinsicsCalculator, so both kinds of value agree.
        /// </summary>
        public void setFxFallbackValues(float fx, float fy, int frameWidth, int frameHeight)
        {
          
            useFallbackFxFyValues = true;
            fallbackCameraFx = fx;
            fallbackCameraFy = fy;
            fallbackNativeFrameWidth = frameWidth;
            fallbackNativeFrameHeight = frameHeight;
            fallbackHorizontalViewAngle = CamIntrinsicsCalculator.calculateFOVInDegree(fallbackCameraFx, fallbackNativeFrameWidth);
            fallbackVerticalViewAngle = CamIntrinsicsCalculator.calculateFOVInDegree(fallbackCameraFy, fallbackNativeFrameHeight);
        }

        /// <summary>
        /// With createIfNull false this returns null until UserHead has created its background
        /// object; otherwise it gets or adds the component on that object.
        /// </summary>
        public  static ARBackground instance(bool createIfNull = true)
        {
            if (!createIfNull)
            {
                if (UserHead.hasArBackgroundCreated())
                return UserHead.arBackground.GetComponent<ARBackground>();
                else return null;
            }
            return UserHead.arBackground.aEx_GetOrAddComponent<ARBackground>();
        }

        private void OnEnable()
        {
            // When the device manages the AR background, the component disables itself before
            // building anything.
            if (VRHelper.IsExternalArBg())
            {
                Debug.LogWarning("Because arBgManagedByDevice the arBackground will not be shown");
                enabled = false;
                return;
            }

            // A failure here is only logged, so the quad is still built and the view values stay
            // at whatever was loaded, possibly -1.
            try
            {
                loadFovFromHardware();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            Debug.Log("ARBackground OnEnable; now verticalViewAngle=" + verticalViewAngle);
            // A new quad mesh is made on every enable.
            gameObject.aEx_GetOrAddComponent<MeshFilter>().sharedMesh = createQuad("Quad");
            MeshRenderer mr = gameObject.aEx_GetOrAddComponent<MeshRenderer>();
            // Shader or renderer setup errors are logged so that the renderer below is still
            // enabled.
            try
            {
                mr.aEx_setShader("Unlit/UnlitTextureAlwaysInBack");
                mr.receiveShadows = false;
                mr.useLightProbes = false;
                mr.reflectionProbeUsage = ReflectionProbeUsage.Off;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            mr.enabled = true;

            // StereoView is created through execOnNextUpdate, not within OnEnable itself.
            if (useStereoView)
            {
                gameObject.execOnNextUpdate(
                    () => { StereoView.instance(true); },
                    1,1
                    );
            }
        }

        /// <summary>
        /// Only hides the renderer; the mesh, material and texture stay in place for the next
        /// enable.
        /// </summary>
        public void OnDisable()
        {
            MeshRenderer m = GetComponent<MeshRenderer>();
            if (m != null)
            {
                m.enabled = false;
            }
        }

        /// <summary>
        /// An orientation change takes precedence; the stereo check runs only on frames where none
        /// is pending. Until the coroutine updates oldOrientation, each frame starts another one,
        /// and the repeated check inside it makes only the first one act.
        /// </summary>
        private void Update()
        {
            ScreenOrientation newOrient = Screen.orientation;

            if (newOrient != oldOrientation && backgroundTexture != null)
            {
                StartCoroutine(updateBgBasedOnNewOrientation(newOrient));
            }
            else
            if (useStereoView)
            {
                bool nextStereoViewEnabled = StereoView.instance(false).enabled;
                if (stereoViewEnabled != nextStereoViewEnabled)
                {
                    // Recomputes the screen ratio for the new stereo state before rescaling,
                    // because applyScalingAndRotation reads aspOfScreen.
                    recalcScreenAspectRatio(nextStereoViewEnabled);
                    applyScalingAndRotation(backgroundTexture, newOrient);
                    stereoViewEnabled = nextStereoViewEnabled;
                }
            }
        }

        private IEnumerator updateBgBasedOnNewOrientation(ScreenOrientation o)
        {
            // wait a moment in order to let the screens orientation apply the new orientation
            yield return new WaitForSeconds(.1f);
            // Checked again because several of these coroutines can be waiting at once.
            if (o != oldOrientation && backgroundTexture != null)
            {
                oldOrientation = o;
                Debug.Log("Device switched to Screen.orientation=" + o + " & Input.deviceOrientation=" + Input.deviceOrientation);
                // Only mobile platforms rescale; passing -1 to setBackgroundToCamDistance keeps
                // the current distance but recomputes the size for the new screen ratio.
                if (SystemHelper.isAndroid() || SystemHelper.is_iOS())
                {
                    if (useStereoView)
                    {
                        recalcScreenAspectRatio(StereoView.instance(false).enabled);
                    }
                    applyScalingAndRotation(backgroundTexture, o);
                    setBackgroundToCamDistance(-1);
                }
            }
            yield return null;
        }


        /// <summary>
        /// In stereo each eye gets half the width; 1920x1080 gives 1080/960 = 1.125 in stereo and
        /// 1920/1080 = 1.778 otherwise.
        /// </summary>
        private void recalcScreenAspectRatio(bool stereoViewEnabled)
        {
            if (stereoViewEnabled)
            {
                aspOfScreen = Screen.width / 2f > Screen.height ? Screen.width / 2f / Screen.height : Screen.height / (Screen.width / 2f);
            }
            else
            {
                aspOfScreen = Screen.width > Screen.height ? (float)Screen.width / (float)Screen.height : (float)Screen.height / (float)Screen.width;
            }
        }

        /// <summary>
        /// A unit quad centred on the origin, so localScale equals its size in parent units; each
        /// UV matches its vertex corner, and triangles 0-1-2 and 2-1-3 cover it.
        /// </summary>
        private Mesh createQuad(string name)
        {
            Vector3[] vertices = {
                new Vector3(0.5f,0.5f,0),
                new Vector3(0.5f,-0.5f,0),
                new Vector3(-0.5f,0.5f,0),
                new Vector3(-0.5f,-0.5f,0)
            };
            Vector2[] uvs = {
                new Vector2(1,1),
                new Vector2(1,0),
                new Vector2(0,1),
                new Vector2(0,0)
            };
            int[] triangles = { 0, 1, 2, 2, 1, 3 };
            Mesh m = new Mesh {vertices = vertices, uv = uvs, triangles = triangles, name = name};
            m.RecalculateNormals();
            return m;
        }


        /// <summary>
        /// Only the desktop webcam path is taken here.
        /// </summary>
        private void loadFovFromHardware()
        {
                loadIntrinsicsForDesktopWebcams();
        }

        /// <summary>
        /// Copies the fallback values into the live fields. When the focal-length fallbacks are in
        /// use, it recomputes both angles from them and logs a warning when an angle that was
        /// already set differs.
        /// </summary>
        private void loadIntrinsicsForDesktopWebcams()
        {
            Debug.Log("Now loading desktop webcam hardware intrinsics");

            WebCamSelectionHelper.loadKnownCamIntrinsics(this);

            nativeFrameWidth = fallbackNativeFrameWidth;
            nativeFrameHeight = fallbackNativeFrameHeight;
            horizontalViewAngle = fallbackHorizontalViewAngle;
            verticalViewAngle = fallbackVerticalViewAngle;

            if (useFallbackFxFyValues)
            {
                if (fallbackCameraFx <= 0 || fallbackCameraFy <= 0)
                {
                    throw new Exception("fallbackCameraFx or fallbackCameraFy not set");
                }
                focalLengthInPixelX = fallbackCameraFx;
                focalLengthInPixelY = fallbackCameraFy;
                float hfovFromIntrinsics = CamIntrinsicsCalculator.calculateFOVInDegree(focalLengthInPixelX, nativeFrameWidth);
                float vfovFromIntrinsics = CamIntrinsicsCalculator.calculateFOVInDegree(focalLengthInPixelY, nativeFrameHeight);
                if  (horizontalViewAngle != -1 && horizontalViewAngle != hfovFromIntrinsics)
                {
                    Debug.LogWarning("replacing horizontalViewAngle=" + horizontalViewAngle
                                         + " with " + hfovFromIntrinsics);
                }
                if (verticalViewAngle != -1 && verticalViewAngle != vfovFromIntrinsics)
                {
                    Debug.LogWarning("replacing verticalViewAngle=" + verticalViewAngle
                                        + " with " + vfovFromIntrinsics);
                }
                horizontalViewAngle = hfovFromIntrinsics;
                verticalViewAngle = vfovFromIntrinsics;
            }
        }

        /// <summary>
        /// Requires a positive horizontal angle. A negative vertical angle is replaced by one
        /// derived from the horizontal angle and the texture size. The vertical angle is then
        /// corrected for aspect before both focal lengths are computed against frameWidth and
        /// frameHeight.
        /// </summary>
        private void calcIntrinsics()
        {
            if (horizontalViewAngle <= 0)
            {
                throw new Exception("calcIntrinsics: horizontalViewAngle and "
                                       + "verticalViewAngle not set via ARBackground.loadFovFromHardware() "
                                          + "before intrinsics were calculated");
            }

            float vfovFallback = CamIntrinsicsCalculator.calcVerticalFieldOfViewForVirtualCam(horizontalViewAngle,
                                    frameHeight, frameWidth);
            if (verticalViewAngle < 0)
            {
                verticalViewAngle = vfovFallback;
            }

            Debug.Log("calcIntrinsics:");
            Debug.Log("  > frameWidth=" + frameWidth);
            Debug.Log("  > frameHeight=" + frameHeight);
            Debug.Log("  > horizontalViewAngle="+ horizontalViewAngle);
			Debug.Log("  > verticalViewAngle="+ verticalViewAngle);
            fixVerticalViewAngle();

            focalLengthInPixelX = CamIntrinsicsCalculator.calcFocalLengthInPixel(horizontalViewAngle, frameWidth);
            focalLengthInPixelY = CamIntrinsicsCalculator.calcFocalLengthInPixel(verticalViewAngle, frameHeight);
        }

        /// <summary>
        /// Remember the angle before and after the last correction, so that calling calcIntrinsics
        /// again for each new texture does not compound the scaling.
        /// </summary>
        private float unfixedVerticalViewAngle = -1;
        private float fixedVerticalViewAngle = -1;

        /// <summary>
        /// If the angle still holds the last corrected value, the uncorrected one is restored
        /// first. The angle is then multiplied by the native aspect over the texture aspect: with
        /// native 1280x720 (1.778) and a 640x480 texture (1.333), 45 degrees becomes 60.
        /// </summary>
        private void fixVerticalViewAngle()
        {
            if (fixedVerticalViewAngle > 0 && verticalViewAngle == fixedVerticalViewAngle)
            {
                verticalViewAngle = unfixedVerticalViewAngle;
            }
            unfixedVerticalViewAngle = verticalViewAngle;
            Debug.Log("  > nativeFrameWidth="+ nativeFrameWidth);
            Debug.Log("  > nativeFrameHeight="+ nativeFrameHeight); 
            float aspectRatioOfNativeFrameSize = nativeFrameWidth / nativeFrameHeight;
            float aspectRatioOfFrame = frameWidth / frameHeight;
            
            Debug.Log("  > aspectRatioOfNativeFrameSize="+ aspectRatioOfNativeFrameSize);
            Debug.Log("  > aspectRatioOfFrame="+ aspectRatioOfFrame);
            verticalViewAngle*=aspectRatioOfNativeFrameSize / aspectRatioOfFrame;
            fixedVerticalViewAngle = verticalViewAngle;
            Debug.Log("  > fixed verticalViewAngle="+ verticalViewAngle);
        }

        /// <summary>
        /// Also overwrites aspOfScreen with the full-screen ratio, replacing any stereo ratio set
        /// by recalcScreenAspectRatio.
        /// </summary>
        private void calcBackgroundSize(Texture t)
        {
            aspOfFrames = t.width > t.height ? (float)t.width / (float)t.height : (float)t.height / (float)t.width;
            aspOfScreen = Screen.width > Screen.height ? (float)Screen.width / (float)Screen.height : (float)Screen.height / (float)Screen.width;
        }

        /// <summary>
        /// Sets rotation first, then the scale for the current orientation and mode, then flips;
        /// flips must come last because they negate the scale just written. Textures other than the
        /// Android type and WebCamTexture keep their rotation.
        /// </summary>
        private void applyScalingAndRotation(Texture t, ScreenOrientation newOrient)
        {
            if (t == null)
            {
                Debug.Log("applyScalingAndRotation got null for passed texture");
                return;
            }

            bool applyHackFlipHorizontal = false;
            bool applyHackFlipVertical = false;

            if (textureType == ANDROID_WEB_CAM_TEXTURE)
            {
                applyDeviceRotationToBackground(newOrient, ref applyHackFlipHorizontal,
                    ref applyHackFlipVertical);
            }
            else
            if (t is WebCamTexture)
            {
                WebCamTexture wct = t as WebCamTexture;
                setBackgroundRotation(-wct.videoRotationAngle);
            }

            Vector2 newScale = new Vector2(fullScreenSize.x, fullScreenSize.y);
            if (Screen.width / Screen.height != aspOfFrames)
            {
                if (Screen.width > Screen.height)
                {
                    // Example: on a 1920x1080 screen (1.778) with a 640x480 texture (1.333), FILL
                    // keeps the full width and raises the height to width / 1.333, cropping top
                    // and bottom, while SHOW keeps the height and narrows the width to height *
                    // 1.333.
                    if (aspOfFrames < aspOfScreen)
                    {
                        if (fillBackgroundMode == Mode.FILL_COMPLETE_SCREEN)
                        {
                            newScale.y = fullScreenSize.x / aspOfFrames;
                        }
                        else
                        if (fillBackgroundMode == Mode.SHOW_COMPLETE_TEXTURE)
                        {
                            newScale.x = fullScreenSize.y * aspOfFrames;
                        }
                    }
                    else
                    {
                        if (fillBackgroundMode == Mode.FILL_COMPLETE_SCREEN)
                        {
                            newScale.x = fullScreenSize.y * aspOfFrames;
                        }
                        else
                        if (fillBackgroundMode == Mode.SHOW_COMPLETE_TEXTURE)
                        {
                            newScale.y = fullScreenSize.x / aspOfFrames;
                        }
                    }
                }
                else
                {
                    // In portrait on desktop, only the width is derived from the full height and
                    // the texture ratio, whatever the mode.
                    if (SystemHelper.isDesktop())
                    {
                        newScale.x = fullScreenSize.y * aspOfFrames;
                    }
                    else
                    {

                        // In portrait the sizes are taken from fullScreenSize.y. One mode sets the
                        // width to that height and the height to it over the texture ratio; the
                        // other divides by the screen ratio and then widens by the texture ratio.
                        if (aspOfFrames < aspOfScreen)
                        {
                            if (fillBackgroundMode == Mode.FILL_COMPLETE_SCREEN)
                            {
                                newScale.x = fullScreenSize.y;
                                newScale.y = fullScreenSize.y / aspOfFrames;
                            }
                            else
                            if (fillBackgroundMode == Mode.SHOW_COMPLETE_TEXTURE)
                            {
                                newScale.y = fullScreenSize.y / aspOfScreen;
                                newScale.x = newScale.y * aspOfFrames;
                            }
                        }
                        else
                        {
                            if (fillBackgroundMode == Mode.FILL_COMPLETE_SCREEN)
                            {
                                newScale.y = fullScreenSize.y / aspOfScreen;
                                newScale.x = newScale.y * aspOfFrames;
                            }
                            else
                            if (fillBackgroundMode == Mode.SHOW_COMPLETE_TEXTURE)
                            {
                                newScale.x = fullScreenSize.y;
                                newScale.y = fullScreenSize.y / aspOfFrames;
                            }
                        }
                    }
                }
            }
            // The depth scale is fixed at 0.1 because the quad is flat.
            transform.localScale = new Vector3(newScale.x, newScale.y, 0.1f);
            applyFlippingFlags(applyHackFlipHorizontal || flipHorizontal,
                               applyHackFlipVertical || flipVertical);
        }

        /// <summary>
        /// Fixed rotation per screen orientation for the Android texture type, each with one flip;
        /// orientations not listed leave the rotation and both flags unchanged.
        /// </summary>
        private void applyDeviceRotationToBackground(ScreenOrientation newOrient, ref bool fixFlipHorizontal, ref bool fixFlipVertical)
        {
            switch (newOrient)
            {
                case ScreenOrientation.Portrait:
                    setBackgroundRotation(-90);
                    fixFlipVertical = true;
                    break;
                case ScreenOrientation.PortraitUpsideDown:
                    setBackgroundRotation(90);
                    fixFlipVertical = true;
                    break;
                case ScreenOrientation.LandscapeLeft:
                    setBackgroundRotation(180);
                    fixFlipHorizontal = true;
                    break;
                case ScreenOrientation.LandscapeRight:
                    setBackgroundRotation(0);
                    fixFlipHorizontal = true;
                    break;
            }
        }

        /// <summary>
        /// Rotates about the local z axis, in the plane of the quad.
        /// </summary>
        private void setBackgroundRotation(int rotInDegree)
        {
            transform.localRotation = Quaternion.Euler(Vector3.forward * rotInDegree);
        }

        /// <summary>
        /// Uses the absolute value before negating, so a flip always gives a negative scale instead
        /// of toggling the sign; with neither flag set the scale is left as it is.
        /// </summary>
        private void applyFlippingFlags(bool horizFlip, bool vertFlip)
        {
            if (horizFlip || vertFlip)
            {
                transform.localScale = new Vector3(horizFlip ? -Mathf.Abs(transform.localScale.x) : transform.localScale.x,
                                                   vertFlip ? -Mathf.Abs(transform.localScale.y) : transform.localScale.y,
                                                   transform.localScale.z);
            }
        }

        /// <summary>
        /// Set by setFxFallbackValues and cleared by setFovFallbackValues; it chooses whether the
        /// angles are derived from focal lengths on enable.
        /// </summary>
        public bool useFallbackFxFyValues;

        /// <summary>
        /// Reading .material gives this renderer its own material instance. Intrinsics must be
        /// computed before positioning because the plane's size depends on horizontalViewAngle.
        /// </summary>
        private void initBackgroundTexture(Texture t)
        {
            Material m = GetComponent<MeshRenderer>().material;
            if (m.mainTexture != t)
            {
                m.mainTexture = t;
            }
            
            calcIntrinsics();

            float distOfCamToBg = UserHead.distOfCamToBg;
            calcPosAndScaleOfBgPlane(t, distOfCamToBg);
        }

        /// <summary>
        /// A value of zero or less keeps the current distance. The result is clamped to between 1.1
        /// times the near plane and 0.99 times the far plane, for example [0.33, 990] for 0.3 and
        /// 1000, so the plane is not clipped. The distance is then read back from the transform.
        /// </summary>
        private float setBackgroundToCamDistance(float newDistOfBgToCam = -1)
        {
            if (newDistOfBgToCam <= 0)
            {
                newDistOfBgToCam = getBackgroundToCamDistance();
            }
            newDistOfBgToCam = Mathf.Clamp(
                newDistOfBgToCam,
                Camera.main.nearClipPlane*1.1f,
                Camera.main.farClipPlane*.99f
                );
            Debug.Log("setBackgroundToCamDistance: new dist will be " + newDistOfBgToCam);

            calcPosAndScaleOfBgPlane(backgroundTexture, newDistOfBgToCam);
            return getBackgroundToCamDistance();
        }

        /// <summary>
        /// Adds the parent's local z to this plane's local z.
        /// </summary>
        public float getBackgroundToUserHeadDistance()
        {
            return transform.localPosition.z + gameObject.aEx_GetParent().transform.localPosition.z;
        }

        private float getBackgroundToCamDistance()
        {
            return transform.localPosition.z;
        }

        /// <summary>
        /// Order matters: the ratios come first, then the eye field of view from UserHead, then
        /// position and base size, and finally the scaling that depends on orientation.
        /// </summary>
        private void calcPosAndScaleOfBgPlane(Texture t, float distOfCamToBg)
        {
            calcBackgroundSize(t);
            float fieldOfView = UserHead.updateRightEyeFow(horizontalViewAngle);
            positionBackgroundPlane(distOfCamToBg, fieldOfView, aspOfFrames);
            applyScalingAndRotation(t, Screen.orientation);
        }

        /// <summary>
        /// The visible height at distance d is 2*d*tan(fov/2); d = 10 with fov = 60 gives about
        /// 11.55, and the width is that times the screen ratio. The scale set here uses the texture
        /// ratio and is replaced by applyScalingAndRotation.
        /// </summary>
        private void positionBackgroundPlane(float distOfCamToBg, float fieldOfView, float aspectRatio)
        {
            Vector3 newBackPos = transform.localPosition;
            newBackPos.z = distOfCamToBg;
            transform.localPosition = newBackPos;

            fullScreenSize.y = Mathf.Tan((fieldOfView) * Mathf.Deg2Rad * 0.5f) * distOfCamToBg * 2;
            fullScreenSize.x = fullScreenSize.y * aspOfScreen;
            transform.localScale = new Vector3(fullScreenSize.y * aspectRatio, fullScreenSize.y, 0.1f);
        }

        /// <summary>
        /// The static frame size must be set before initBackgroundTexture, because calcIntrinsics
        /// reads it. UserHead is set up with the resulting angle before the change event is sent.
        /// The method returns true whenever it completes.
        /// </summary>
        public bool setBackgroundTexture(Texture newBackground, string textureType = null)
        {
            this.textureType = textureType;
            backgroundTexture = newBackground;
            frameHeight = backgroundTexture.height;
            frameWidth = backgroundTexture.width;
            initBackgroundTexture(backgroundTexture);
            Debug.Log("new Background texture set, newBackground=" + newBackground);
            UserHead.initUserHead(horizontalViewAngle);
            EventBus.Broadcast(EVENT_AR_BACKGROUND_TEXTURE_CHANGED);
            return true;
        }

        /// <summary>
        /// Does nothing when the same texture is already set.
        /// </summary>
        public void setBackgroundTexture(Texture2D newBgTex)
        {
            if (backgroundTexture != newBgTex)
            {
                setBackgroundTexture(newBgTex, "Texture2D");
            }
        }

        /// <summary>
        /// Writes raw pixel bytes into the current texture, which must be a Texture2D; the byte
        /// count must match its size and format.
        /// </summary>
        public void setBackgroundTexture(byte[] img)
        {          
            Texture2D tmpTex = backgroundTexture as Texture2D;
            tmpTex.LoadRawTextureData(img);
            tmpTex.Apply();
        }

        public Texture getBackgroundTexture()
        {
            return backgroundTexture;
        }

        [Obsolete] // this is not correct according to api doc; use webCamTexture.isPlaying (if not null)
        public bool isMovieBackground()
        {
            // The as cast yields null for any other texture type, so this returns false for them.
            return backgroundTexture as MovieTexture != null;
        }

        /// <summary>
        /// Broadcast by setBackgroundTexture after each texture change.
        /// </summary>
        internal const string EVENT_AR_BACKGROUND_TEXTURE_CHANGED = "onArBackgroundTextureChanged";
        /// <summary>
        /// The value last given to setBackgroundTexture, possibly null; applyScalingAndRotation
        /// reads it.
        /// </summary>
        private string textureType;
    }
}

/*
 * Binds managed code to the native tracking and reconstruction library through P/Invoke and wraps
 * the calls that need buffers or checks around them. trackFrame clears the event buffer and lets
 * the library fill the odometry pose and events for one frame. It reports failure when the pose
 * leaves a fixed range. The pose getters allocate fixed-size float arrays, have the library fill
 * them, and turn the results into Unity vectors and quaternions, deriving world rotations through
 * Util.MathCvHelper. Markers are registered either from image bytes or from cloud marker files,
 * which are unpacked to a yaml file first.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;

namespace BrisaLio
{
internal class NativeTracker
{
    /// <summary>
    /// Every DllImport here binds to this one library name, so changing it retargets all native
    /// calls at once.
    /// </summary>
    const string nativeLibName = "Reconstruction-osx";

    /// <summary>
    /// Bound, in units, on each odometry position coordinate; trackFrame reports failure past it.
    /// </summary>
    const float maxCamDist = 100.0f;
    const float yFlip = -1.0f;

    /// <summary>
    /// CallBackFunction logs native messages only while this is false.
    /// </summary>
    static bool noCrash = true;
    static FixedSizedQueue<float> listOfLastMarkerWorldScales = new FixedSizedQueue<float>(5);

    [DllImport(nativeLibName)]
    static internal extern bool native_test();

    [DllImport(nativeLibName)]
    static internal extern void native_trackFrame(byte[] frameData, int height, int width, float[] outOdometryPose, int[] outListOfEvents, int markerId, int channels, bool encoded, bool flip, bool showImage, float[] sensorRotation);

    /// <summary>
    /// Obsolete with the error flag set, so any call fails to compile; the message names the
    /// replacement.
    /// </summary>
    [DllImport(nativeLibName)]
    [Obsolete("use native_setOdometryIntrinsic instead", true)]
    static internal extern void native_resetTrackers();

    [DllImport(nativeLibName)]
    static internal extern int native_getKFSize();

    [DllImport(nativeLibName)]
    static internal extern void native_doSlam(bool doSlam);

    [DllImport(nativeLibName)]
    static internal extern bool native_isSlamEnabled();

    [DllImport(nativeLibName)]
    static internal extern void native_setDebug(bool enabled);

    /// <summary>
    /// A delegate of this type, such as one wrapping CallBackFunction, can become the IntPtr for
    /// SetDebugFunction through Marshal.GetFunctionPointerForDelegate. It must stay referenced
    /// while native code may call it, since a collected delegate leaves a dangling pointer.
    /// </summary>
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    public delegate void MyDelegate(string str);
    [DllImport(nativeLibName)]
    static internal extern void SetDebugFunction(IntPtr ptr);

    [DllImport(nativeLibName)]
    static internal extern void native_addCloudMarker(string yamlPath, byte[] markerData, int height, int width, int channels, bool encoded, bool flip,bool showImage);

    [DllImport(nativeLibName)]
    static internal extern void native_addCloudMarkerYaml(string yamlPath);

    [DllImport(nativeLibName)]
    static internal extern void native_addMarker(byte[] markerData, int height, int width, int channels, bool encoded, bool flip, bool showImage);

    /// <summary>
    /// Also a compile error when called; intrinsics are set separately for the marker tracker and
    /// for odometry.
    /// </summary>
    [DllImport(nativeLibName)]
    [Obsolete("Use native_setMarkerTrackerIntrinsic and native_setOdometryIntrinsic instead", true)]
    static internal extern void native_resetIntrinsicMatrix(float fx, float fy, float cx, float cy);

    [DllImport(nativeLibName)]
    [Obsolete("use native_needResetMarkerTracker instead", true)]
    static internal extern void native_resetMarkerTracker();

    [DllImport(nativeLibName)]
    static internal extern void native_needResetMarkerTracker(bool reset);

    [DllImport(nativeLibName)]
    static internal extern bool native_getMarkerTrackerPose(float[] camRot, float[] camWorldTranslation, float[] markerRotInMarkerSpace, float[] markerWorldTranslation, float[] markerWorldScale);

    [DllImport(nativeLibName)]
    static internal extern void native_resetNativeWrapper();

    [DllImport(nativeLibName)]
    static internal extern void native_getDepthMapInVectors(float[] depthMap, byte[] colors);

    [DllImport(nativeLibName)]
    static internal extern void native_getLasKFPose(float[] kfPose);

    [DllImport(nativeLibName)]
    static internal extern int native_getPointCloudSize();

    [DllImport(nativeLibName)]
    static internal extern string native_getErrorCatch();

    [DllImport(nativeLibName)]
    static internal extern int native_getDataCount();

    [DllImport(nativeLibName)]
    static internal extern void native_setMarkerPoseType(int markerPoseType);

    [DllImport(nativeLibName)]
    static internal extern int native_getRaySize();

    [DllImport(nativeLibName)]
    static internal extern void native_getRaysTriangulation(double[] start, double[] direction);

    [DllImport(nativeLibName)]
    static internal extern void native_getMarkerCenterAndTranslationAndRotationInMarkerSpace(double[] markerCenter, double[] translation, double[] rotation);

    [DllImport(nativeLibName)]
    [Obsolete("use native_setOdometryIntrinsic instead", true)]
    static internal extern void native_resizeOdometry(bool reset);

    [DllImport(nativeLibName)]
    static internal extern void native_MarkerInmarkerSpaceAndCamInOdoemtrySpace(float[] camOdometryPos, float[] markerOdometryPos, float[] markerSpacePos);

    [DllImport(nativeLibName)]
    static internal extern void native_initAndResetScanner(bool scannerMode, string scannerPath);

    /// <summary>
    /// Overloads the three-array declaration above; without an EntryPoint both bind the same native
    /// symbol by method name. getMarkerInMarkerSpaceAndCamInOdoemtrySpace uses this form.
    /// </summary>
    [DllImport(nativeLibName)]
    static internal extern bool native_MarkerInmarkerSpaceAndCamInOdoemtrySpace(float[] camOdometryPos, float[] markerOdometryDirRay, float[] markerSpacePos, float[] odometryCamRot,float[] markerSpaceRot);

    [DllImport(nativeLibName)]
    static internal extern void native_setOdometryIntrinsic(float fx, float fy, float cx, float cy, int odometryTrackingScaleFactor);

    [DllImport(nativeLibName)]
    static internal extern void native_setMarkerTrackerIntrinsic(float fx, float fy, float cx, float cy);

    /// <summary>
    /// Obsolete without the error flag, so calls only warn; native_setBuildMeshSettings takes the
    /// same three flags plus haveMeshColored.
    /// </summary>
    [DllImport(nativeLibName)]
    [Obsolete]
    static internal extern void native_savePointCloudToYaml(bool buildMesh = true, bool multiTexturing = false, bool hideUnseenFace = false);

    [DllImport(nativeLibName)]
    static internal extern void native_setReconstructionSettings(int nn_points, int samplesPerNode, int depth, float scale, float radius);

    [DllImport(nativeLibName)]
    static internal extern void native_getReconstructionSettings(float[] parameters);

    [DllImport(nativeLibName)]
    static internal extern void native_getReconstructionVoxelSettings(float[] parameters);

    [DllImport(nativeLibName)]
    static internal extern void native_setReconstructionVoxelSettings(int maxNrOfVoxel, int samplePerVoxel, float voxelSize);

    [DllImport(nativeLibName)]
    static internal extern void native_setTempDir(string path);

    [DllImport(nativeLibName)]
    static internal extern void native_getMeshVertices(float[] meshVertices, float[] verticeIndices, float[] verticesColor);

    [DllImport(nativeLibName)]
    static internal extern void native_getMeshVerticesSize(float[] meshSize, float[] indicesSize, float[] verticesSize);

    [DllImport(nativeLibName)]
    static internal extern void native_setBuildMeshSettings(bool buildMesh = true, bool multiTexturing = false, bool hideUnseenFace = false, bool haveMeshColored = true);

    [DllImport(nativeLibName)]
    static internal extern void native_onDestroy();

    [DllImport(nativeLibName)]
    static internal extern void native_saveCloudMarker();

    [DllImport(nativeLibName)]
    static internal extern bool native_getVoxelTreeStatus();

    public NativeTracker()
    { }

    /// <summary>
    /// Track the provided frame.
    /// </summary>
    /// <returns>Success or not</returns>
    /// <param name="sensorRotation">Sensor rotation.</param>
    internal static bool trackFrame(byte[] buf, int height, int width, float[] outOdometryPose, int[] outListOfEvents, int channels, float[] sensorRotation, bool encoded = false, bool flip = false, bool showImage = false)
    {
        // Cleared first so that slots the native call leaves unwritten read as 0 rather than
        // holding the previous frame's events.
        Array.Clear(outListOfEvents, 0, outListOfEvents.Length);
        // The marker id argument is fixed at 0.
        native_trackFrame(buf, height, width, outOdometryPose, outListOfEvents, 0, channels, encoded, flip, showImage, sensorRotation);
        
        // Only the first three pose values are checked: a pose starting (5, -150, 2) exceeds 100
        // and returns false, though the array still holds it for the caller.
        if (Mathf.Abs(outOdometryPose[0]) > maxCamDist || Mathf.Abs(outOdometryPose[1]) > maxCamDist || Mathf.Abs(outOdometryPose[2]) > maxCamDist)
        {
            return false;
        }
        return true;

    }

    internal static int add2dMarker(byte[] markerData, int height, int width, int channels, bool encoded = false, bool flip = false)
    {
        // Always returns 0; the native call has no result, and its image preview is off.
        native_addMarker(markerData, height, width, channels, encoded, flip, false);
        return 0;
    }

    // The marker tracker's pose; false (identity and zeros) when it has none.
    internal static bool getFixedMarkerTrackerPose(out Quaternion fixedMarkerRot, out Vector3 fixedMarkerTranslationInOdometrySpace, out Quaternion markerRotInOdoemtrySpace, out Vector3 markerInCamPosFixedInOdoemtrySpace, out float odometrySpaceScale)
    {
        // Buffer sizes match what the conversions read: four quaternion components, three position
        // coordinates and a single scale.
        float[] camRot = new float[4], camPos = new float[3], markerRot = new float[4], markerPos = new float[3], scale = new float[1];
        bool found = native_getMarkerTrackerPose(camRot, camPos, markerRot, markerPos, scale);
        markerRotInOdoemtrySpace = found ? toQuaternion(markerRot) : Quaternion.identity;
        // Copied because calcMarkerWorldRot takes the rotation by ref, which keeps any change it
        // makes out of the markerRotInOdoemtrySpace result.
        Quaternion rotInMarkerSpace = markerRotInOdoemtrySpace;
        // The camera rotation goes through fixOdometryCamRot before being combined with the marker
        // rotation.
        fixedMarkerRot = found ? Util.MathCvHelper.calcMarkerWorldRot(Util.MathCvHelper.fixOdometryCamRot(toQuaternion(camRot)), ref rotInMarkerSpace) : Quaternion.identity;
        fixedMarkerTranslationInOdometrySpace = toVector3(markerPos);
        // Marker minus camera gives the camera-to-marker offset, e.g. marker (1, 2, 3) and camera
        // (1, 0, 0) give (0, 2, 3).
        markerInCamPosFixedInOdoemtrySpace = toVector3(markerPos) - toVector3(camPos);
        odometrySpaceScale = found ? scale[0] : 0;
        return found;
    }

    // Marker and camera positions and the camera-to-marker ray in odometry space, and the marker's world rotation.
    internal static bool getMarkerInMarkerSpaceAndCamInOdoemtrySpace(out Vector3 markerTranslation, out Vector3 camTranslation, out Vector3 markerInCamTranslation, out Quaternion markerRotation)
    {
        float[] camPos = new float[3], markerRay = new float[3], markerPos = new float[3], camRot = new float[4], markerRot = new float[4];
        // Arrays go in the native parameter order: camera position, marker ray, marker position,
        // camera rotation, marker rotation. So markerTranslation comes from the marker-space slot.
        bool found = native_MarkerInmarkerSpaceAndCamInOdoemtrySpace(camPos, markerRay, markerPos, camRot, markerRot);
        camTranslation = toVector3(camPos);
        markerInCamTranslation = toVector3(markerRay);
        markerTranslation = toVector3(markerPos);
        // As in getFixedMarkerTrackerPose, rotations are converted only when found, while
        // translations are read from the arrays either way.
        Quaternion rotInMarkerSpace = found ? toQuaternion(markerRot) : Quaternion.identity;
        markerRotation = found ? Util.MathCvHelper.calcMarkerWorldRot(Util.MathCvHelper.fixOdometryCamRot(toQuaternion(camRot)), ref rotInMarkerSpace) : Quaternion.identity;
        return found;
    }

    static Vector3 toVector3(float[] a) { return new Vector3(a[0], a[1], a[2]); }

    /// <summary>
    /// Array order is x, y, z, w, the order Unity's Quaternion constructor takes.
    /// </summary>
    static Quaternion toQuaternion(float[] a) { return new Quaternion(a[0], a[1], a[2], a[3]); }

    /// <summary>
    /// Fits MyDelegate's signature; the message is logged with rich-text tags for the Unity
    /// console.
    /// </summary>
    public static void CallBackFunction(string str)
    {
        if (!noCrash)
        {
            Debug.LogError("<b><color=black>Native ERR: </color></b>" + str);
        }
    }


    /// <summary>
    /// The parameter shadows the static noCrash field, so only the caller's argument decides
    /// whether anything is logged.
    /// </summary>
    static void checkForCppErrors(bool noCrash)
    {

        if (!noCrash)
        {
    		string cppError = "TODO uncomment call to native_getErrorCatch again";
            Debug.LogError("<b><color=black>Native ERR: </color></b>" + cppError);
        }
    }

    internal static int addCloudMarker(FileX markerFile)
    {
        // Exact, case-sensitive match on yaml; every other extension is treated as a zip archive.
        if (markerFile.extension=="yaml")
        {
            return addCloudMarkerFromYamlFile(markerFile);
        }
        else
        {
            Debug.Log("start unzipping .cloud file: " + markerFile);
            // Unpacks next to the marker file, into a target built from its parent directory and
            // the name _extr.
            FileX extractTo = new FileX(markerFile.parentDir, "_extr", false);
            ZipHelper.unzip(markerFile, extractTo);
            // The archive must contain a yaml file: otherwise yamlF is null and reading yamlF.path
            // on the next line throws.
            FileX yamlF = getYamlFileIn(extractTo);
            Debug.Log("cloudMarker yaml file: " + yamlF.path);
            return addCloudMarkerFromYamlFile(yamlF);
        }

    
    }

    static FileX getYamlFileIn(FileX cloudUnzipFolder)
    {
        // Returns the first child whose extension is yaml, in getChildren order, or null when
        // there is none.
        List<FileX> children = cloudUnzipFolder.getChildren();
        foreach (FileX child in children)
        {
            if (child.extension=="yaml")
            {
                return child;
            }
        }
        return null;
    }

    static int addCloudMarkerFromYamlFile(FileX yamlFile)
    {
        // Always reports 0; the native call returns nothing to check.
        native_addCloudMarkerYaml(yamlFile.path);
        return 0;
    }

    /// <summary>
    /// Produces {a, b, } with a comma and a space after every element.
    /// </summary>
    static String arrayToString(float[] array)
    {
        String arrayS = "{";
        foreach(float element in array)
        {
            arrayS = arrayS + element + ", ";
        }
        return arrayS + "}";
    }

}
}

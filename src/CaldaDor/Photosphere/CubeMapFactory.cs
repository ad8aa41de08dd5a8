using System;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace CaldaDor.Photosphere {
    /// <summary>
    /// Builds panoramic cube maps from a marker's slice packs, one textured cube primitive per
    /// slice, all parented under a wrapper object.
    /// </summary>
    public static class CubeMapFactory {
        /// <summary>
        /// Create a cube map game object from a MarkerV3. 
        /// </summary>
        /// <param name="markerV3"></param>
        /// <param name="config">The display settings from the HoloConfig.</param>
        /// <param name="extractTo"></param>
        /// <returns>The created cube map game object.</returns>
        public static GameObject loadCubeMapAsync(this MarkerV3 markerV3, HoloConfig config, FileX extractTo) {
            FileX downloadFolder = markerV3.getDownloadFolderForSlices(extractTo);
            // The code relies on slices[0] being the high-res pack and slices[1] the low-res pack,
            // so a marker needs at least two packs.
            SlicePack highResBox = markerV3.slices[0];
            SlicePack lowResBox = markerV3.slices[1];

            if (config.show) {
                // The high-res faces are returned directly, with no wrapper and no low-res stage.
                if (highResBox.isAllSlicesOfflineAvailable(downloadFolder)) { // Just create because we have high res all local
                    return createCubeSlices(highResBox, downloadFolder);
                } else { // Download high res if not all on disk, in the meantime use low res, when done swap and destroy low res 
                    GameObject wrapper = new GameObject("CubeMapWrapperWithLowAndHighResVersion");

                    // Low-res faces are shown at once. High-res faces are added beside them as
                    // they arrive, and the low-res object is destroyed once every high-res slice
                    // is done.
                    if (lowResBox.isAllSlicesOfflineAvailable(downloadFolder)) {
                        // Create shown low res version and download hidden high res version
                        GameObject lowResGo = wrapper.aEx_addChild(createCubeSlices(lowResBox, downloadFolder));
                        wrapper.aEx_addChild(highResBox.downloadAndCreateSlices(downloadFolder, lowResGo));
                    } else {
                        // Load low res at first because it is not returned from filesystem and we don't have timeout logic by now.
                        wrapper.aEx_addChild(lowResBox.downloadAndCreateSlices(downloadFolder, null,
                                            (lowResGo) => { wrapper.aEx_addChild(highResBox.downloadAndCreateSlices(downloadFolder, lowResGo)); }
                                    ));
                    }
                    return wrapper;
                }
            } else { // If sphere is not shown (but something else) we want to preload it anyway.
                // Both packs are fetched for later use, and no game object is created.
                highResBox.downloadSlices(downloadFolder);
                lowResBox.downloadSlices(downloadFolder);
            }
            // Null is returned only when config.show is false, so callers must handle a null
            // result.
            return null;
        }
        /// <summary>
        /// Download and create all slices for a FullBoxModel.
        /// </summary>
        /// <param name="self"></param>
        /// <param name="downloadFolder">folder to download to</param>
        /// <param name="goWithLowerResVersion">the go that currently shows a lower res cube map</param>
        /// <param name="allSlicesLoaded"></param>
        /// <returns>a GameObject with a slice wrapper that will contain the created slices</returns>
        private static GameObject downloadAndCreateSlices(this SlicePack self, FileX downloadFolder, GameObject goWithLowerResVersion,
                                                               Action<GameObject> allSlicesLoaded = null) {
            // The wrapper is returned while still empty. Each face is added when its slice
            // download completes, so faces appear one at a time.
            GameObject slicesWrapper = new GameObject("SliceWrapper for " + self);

            self.downloadSlices(downloadFolder,
                    (downloadedSliceFile, sliceNr) => {
                        slicesWrapper.aEx_addChild(createCubeSliceX(downloadedSliceFile, sliceNr));
                    },
                    () => {
                        // if we have lower quality version, destroy it
                        if (goWithLowerResVersion != null) {
                            // Destruction is deferred to the low-res object's next update. Until
                            // then both versions exist under the same wrapper.
                            MonoCommandFactory.execOnNextUpdate(goWithLowerResVersion, () => { goWithLowerResVersion.aEx_destroy(); });
                        }
                        // By this point the wrapper holds every face of this pack.
                        allSlicesLoaded?.Invoke(slicesWrapper);
                    });
            return slicesWrapper;
        }

        /// <summary>
        /// Create game objects for all slices of the provided box model if all slices are available locally.
        /// </summary>
        /// <param name="self"></param>
        /// <param name="downloadFolder">folder to download to</param>
        /// <returns>a GameObject with a slice wrapper that will contain the created slices</returns>
        private static GameObject createCubeSlices(SlicePack self, FileX downloadFolder) {
            GameObject slicesWrapper = new GameObject("SliceWrapper for " + self);
            // One face is created per source. Only slice numbers 0 to 5 get a pose, so any further
            // slice stays at the wrapper's origin.
            for (int sliceNr = 0; sliceNr < self.sources.Count; sliceNr++) {
                FileX localSliceFile = self.getSliceHashedFileName(sliceNr, downloadFolder);
                slicesWrapper.aEx_addChild(createCubeSliceX(localSliceFile, sliceNr));
            }
            return slicesWrapper;
        }
        private static GameObject createCubeSliceX(FileX localSliceFile, int sliceNr) {
            Debug.Log("Creating GO for slice side " + sliceNr + ". from file=" + localSliceFile);
            Texture2D tex = IO.loadTextureFromFile(localSliceFile, true);
            GameObject face = GameObject.CreatePrimitive(PrimitiveType.Cube);
            face.name = "CubeSlide " + sliceNr;
            face.transform.localScale = new Vector3(-1, 1, 1); // negative scale in x axis - needed to get it aligned correctly with the image.
            face.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", tex);
            face.GetComponent<Renderer>().aEx_setShader(Photosphere.USED_SPHERE_SHADER_NAME);
            applyFaceLocalPose(face, sliceNr);
            return face;
        }

        /// <summary>
        /// Slice numbers map to sides: 0 is -x, 1 is +x, 2 is +y, 3 is -y, 4 is +z, 5 is -z.
        /// Changing this mapping reorders every photo's faces.
        /// </summary>
        private static void applyFaceLocalPose(GameObject face, int sliceNr) {
            float d = 0.5f; // half side length because primitive cube has side length of 1
            switch (sliceNr) {
                case 1:
                    face.transform.localPosition = new Vector3(d, 0, 0);
                    face.transform.localEulerAngles = new Vector3(0, 90, 0);
                    break;
                case 0:
                    face.transform.localPosition = new Vector3(-d, 0, 0);
                    face.transform.localEulerAngles = new Vector3(0, 270, 0);
                    break;
                case 2:
                    face.transform.localPosition = new Vector3(0, d, 0);
                    face.transform.localEulerAngles = new Vector3(270, 0, 0);
                    break;
                case 3:
                    face.transform.localPosition = new Vector3(0, -d, 0);
                    face.transform.localEulerAngles = new Vector3(90, 0, 0);
                    break;
                case 4:
                    face.transform.localPosition = new Vector3(0, 0, d);
                    face.transform.localEulerAngles = new Vector3(0, 0, 0);
                    break;
                case 5:
                    face.transform.localPosition = new Vector3(0, 0, -d);
                    face.transform.localEulerAngles = new Vector3(180, 0, 180);
                    break;
            }
        }
        /// <summary>
        /// With error set to true, any call to this method fails to compile. Its face order differs
        /// from applyFaceLocalPose.
        /// </summary>
        [Obsolete("Only example code to help writing the createCubeSliceX method", true)]
        private static void exampleCodeToCreateACubeMapFromSingleJpg(GameObject gameObject) {
            Texture2D tex = Resources.Load<Texture2D>("Textures/TestCubeMap");
            Texture2D[] texArray = new Texture2D[6];
            GameObject[] cubeArray = new GameObject[6];
            int scale = 100;
            int halfScale = scale / 2;
            for (int i = 0; i < 6; i++) {
                // The source texture is cut into six equal vertical strips. For example, a 6144 px
                // wide image gives six strips of 1024 px.
                Color[] c1 = tex.GetPixels(tex.width / 6 * i, 0, tex.width / 6, tex.height);
                texArray[i] = new Texture2D(tex.width / 6, tex.height);
                texArray[i].SetPixels(c1);
                texArray[i].Apply();

                cubeArray[i] = GameObject.CreatePrimitive(PrimitiveType.Cube);
                cubeArray[i].name = "CubeSlide " + i;
                cubeArray[i].transform.parent = gameObject.transform;
                cubeArray[i].transform.localScale = new Vector3(scale, scale, scale);
                cubeArray[i].GetComponent<MeshRenderer>().material.SetTexture("_MainTex", texArray[i]);
            }
            cubeArray[0].transform.localPosition = new Vector3(-halfScale, 0, 0);
            cubeArray[0].transform.localEulerAngles = new Vector3(0, 270, 0);
            cubeArray[1].transform.localPosition = new Vector3(0, 0, halfScale);
            cubeArray[1].transform.localEulerAngles = new Vector3(0, 0, 0);
            cubeArray[2].transform.localPosition = new Vector3(halfScale, 0, 0);
            cubeArray[2].transform.localEulerAngles = new Vector3(0, 90, 0);
            cubeArray[3].transform.localPosition = new Vector3(0, 0, -halfScale);
            cubeArray[3].transform.localEulerAngles = new Vector3(180, 0, 180);
            cubeArray[4].transform.localPosition = new Vector3(0, -halfScale, 0);
            cubeArray[4].transform.localEulerAngles = new Vector3(90, 0, 0);
            cubeArray[5].transform.localPosition = new Vector3(0, halfScale, 0);
            cubeArray[5].transform.localEulerAngles = new Vector3(270, 0, 0);
        }
    }
}

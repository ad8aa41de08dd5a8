/*
 * Builds textured sphere GameObjects that carry a ReverseNormals component, in three forms. The
 * first is one octahedron-based sphere with a single texture. The second is a parent object
 * holding one partial-sphere slice per image tile, laid out on a latitude–longitude grid. The
 * third is a single such slice picked by its number. The convenience overloads forward to the
 * Texture2D or FileX[] versions, which report progress to ProgressScreen under a key built from
 * the name and reach 100 even when they return early. Each created renderer gets an
 * OnDestroyListener that destroys its main texture, so the texture goes away with its GameObject.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.IO;
using System.Collections.Generic;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine.Rendering;

namespace CaldaDor.Photosphere {

	public class Photosphere
	{
        /// <summary>
        /// All three creation paths use this shader name: the tiled and slice paths look it up with
        /// Shader.Find, and the single-texture path goes through aEx_setShader.
        /// </summary>
        public static string USED_SPHERE_SHADER_NAME = "Unlit/UnlitTextureWithColor";

		public string name {get; set;}
		public int subdivisions {get; set;}
		public float radius {get; set;}
		public Texture2D texture {get; set;}

        public Photosphere(string name, int subdivisions, float radius, Texture2D texture){
            this.name = name;
            this.subdivisions = subdivisions;
            this.radius = radius;
            this.texture = texture;
        }

        /// <summary>
        /// With these defaults the texture is null, so createPhotosphere() returns null until a
        /// texture is assigned.
        /// </summary>
        public Photosphere()
        {
            name = "Photosphere";
            subdivisions = 0;
            radius = 1;
            texture = null;
        }


        /// <summary>
        /// Builds from the instance's current properties and returns null when texture is null.
        /// </summary>
        public GameObject createPhotosphere() {
            return createPhotosphere(name, subdivisions, radius, texture);
        }

        /*
        Create spherical object WITHOUT light
        */
        public GameObject createPhotosphere(string name, int subdivisions, float radius, FileX pathToImage) {
            // Loads the image first; if the load yields null, the Texture2D overload returns null.
            return createPhotosphere(name, subdivisions, radius, IO.loadTextureFromFile(pathToImage, true));
        }

        public GameObject createPhotosphere(string name, int subdivisions, float radius, int dimX, int dimY, FileX[] pathsToImages)
        {
            // Forwards to the tiled FileX[] overload.
            return createPhotosphere(name, subdivisions, radius, pathsToImages);
        }

        // The same sphere, its mesh subdivided into heightSegments, with textureOnPhotosphere inside.
        public GameObject createPhotosphere(string name, Texture2D textureOnPhotosphere, int heightSegments, float radius) {
            return createPhotosphere(name, heightSegments, radius, textureOnPhotosphere);
        }

        public GameObject createPhotosphere(string name, int subdivisions, float radius, Texture2D texture) {

            ProgressScreen.showProgress("createPhotoSphere" + name, 0);
            // A null texture ends the call with no GameObject created, but progress is still set
            // to 100 so the progress entry completes.
            if(texture == null)
            {
                ProgressScreen.showProgress("createPhotoSphere" + name, 100);
                return null;
            }
            GameObject go = new GameObject(string.IsNullOrEmpty(name) ? "Photosphere" : name);

            MeshFilter filter = go.AddComponent<MeshFilter>();
            ProgressScreen.showProgress("createPhotoSphere" + name, 35);
            filter.mesh = OctahedronSphereCreator.Create(subdivisions, radius);
            go.AddComponent<MeshRenderer>();
            go.AddComponent<ReverseNormals>();

            ProgressScreen.showProgress("createPhotoSphere" + name, 70);
            go.GetComponent<Renderer>().aEx_setShader(USED_SPHERE_SHADER_NAME);

            go.GetComponent<Renderer>().material.mainTexture = texture;
            OnDestroyListener odl = go.AddComponent<OnDestroyListener>();
            // The lambda captures go, so the texture destroyed is the one on this object's
            // renderer at destroy time.
            odl.onDestroy = () => {
                destroyTexture(go);
            };

			Vector3 scale = go.transform.localScale;
			go.transform.localScale = new Vector3(scale.x, scale.y, scale.z);
            ProgressScreen.showProgress("createPhotoSphere" + name, 100);
            return go;
        }

        public GameObject createPhotosphere(string name, int subdivisions, float radius, FileX[] pathsToImages)
        {
            ProgressScreen.showProgress("createPhotoSphere" + name, 0);

            GameObject parentObject = new GameObject(string.IsNullOrEmpty(name) ? "Photosphere" : name);

            Shader shader = Shader.Find (USED_SPHERE_SHADER_NAME);
            ProgressScreen.showProgress("createPhotoSphere" + name, 20);

            // The image count sets the grid size below and the progress step per tile.
            int numImages = pathsToImages.Length;

            // 0.5 * images.length should be an octahedral number. (like a cubic number. octahedral numbers are sums of square numbers)
            int iMax = (int)Math.Ceiling(Math.Sqrt(0.5f * numImages));
            // With 8 images, sqrt(4)=2 gives iMax 2 and jMax 4, so each cell spans π/2 of latitude
            // and π/2 of longitude. With 6 images, sqrt(3)≈1.73 rounds up to the same 2×4 grid,
            // which leaves two cells empty. jMax is about twice iMax because longitude covers 2π
            // and latitude only π.
            int jMax = (int)Math.Ceiling(Math.Sqrt(0.5f * numImages) * 2);
            float jIncrement = (2 * Mathf.PI) / jMax;
            float iIncrement = Mathf.PI / iMax;

            int index = 0;
            // Integer division: 8 images add 10 each, going from 20 to 100; 3 images add 26 each,
            // ending at 98 before the final call sets 100.
            int increment = 80 / numImages;
            int percent = 20;
            // Tiles are read row by row, latitude i outer and longitude j inner, so pathsToImages
            // must be ordered the same way. When the count does not fit the grid, the grid cells
            // past the last image are left empty.
            for (int i = 0; i < iMax; i++)
            {
                for (int j = 0; j < jMax && index < numImages; j++)
                {
                    // If a tile fails to load, its cell gets no object, but index still advances
                    // below, so later tiles keep their grid positions.
                    Texture2D texture = IO.loadTextureFromFile(pathsToImages[index], true);

                    if (texture != null)
                    {
                        GameObject go = new GameObject("Slice i:" + i + " j:" + j);
                        // The mesh built below covers only this cell: it starts at longitude
                        // j*jIncrement and latitude i*iIncrement and spans one increment in each,
                        // at 64 segments per direction.
                        MeshFilter filter = go.AddComponent<MeshFilter>();

                        // Created spheres are created at their center points.
                        filter.mesh = SphereGenerator.CreateSphere(radius, 64, 64, j * jIncrement, jIncrement, i * iIncrement, iIncrement);
                        go.AddComponent<MeshRenderer>();
                        go.AddComponent<ReverseNormals>();
                        go.GetComponent<Renderer>().material.shader = shader;
                        go.GetComponent<Renderer>().material.mainTexture = texture;
                        OnDestroyListener odl = go.AddComponent<OnDestroyListener>();
                        odl.onDestroy = () =>
                        {
                            destroyTexture(go);
                        };

                        Debug.Log ("Texture: " + pathsToImages[index] );
                        // Each slice becomes a child of parentObject, so destroying the parent
                        // destroys the slices and, through their listeners, their textures.
                        parentObject.aEx_addChild(go, false, false);
                    }

                    //Ajust percentage of progress screen.
                    index++;
                    percent += increment;
                    ProgressScreen.showProgress("createPhotoSphere" + name, percent);
                    Debug.Log ("percent " + percent );
                }
            }

            ProgressScreen.showProgress("createPhotoSphere" + name, 100);
            return parentObject;
        }

        /// <summary>
        /// Shared by every OnDestroyListener set up in this class; the as-cast yields null for a
        /// missing or non-Texture2D main texture, and the null check then skips the destroy call.
        /// </summary>
        private static void destroyTexture(GameObject g)
        {
            Texture2D mainTexture = g.GetComponent<Renderer>().material.mainTexture as Texture2D;
            if (mainTexture != null)
            {
                mainTexture.destroy();
            }
        }

        /// <summary>
        /// Builds only the slice at position number in the grid that createPhotosphere derives from
        /// total, with its own progress key per slice number.
        /// </summary>
        public GameObject createPhotosphereSlice(int number, int total, int subdivisions, float radius, FileX tex) {
            string progressKey = "loadHdSlice#" + number;
            ProgressScreen.showProgress(progressKey, 0);
            Texture2D texture = IO.loadTextureFromFile(tex, true);

            if(texture == null)
            {
                ProgressScreen.showProgress(progressKey, 100);
                return null;
            }

            ProgressScreen.showProgress(progressKey, 20);
            Shader shader = Shader.Find (USED_SPHERE_SHADER_NAME);


            GameObject go = new GameObject("Slice #"+number);

            // Calculate amounts of x and y for this to work
            int numberOfBoxes = total;
            int iMax = (int)Math.Ceiling(Math.Sqrt(0.5f * numberOfBoxes));
            int jMax = (int)Math.Ceiling(Math.Sqrt(0.5f * numberOfBoxes) * 2);
            float jIncrement = (2 * Mathf.PI) / jMax;
            float iIncrement = Mathf.PI / iMax;
            int index = 0;

            MeshFilter filter = go.AddComponent<MeshFilter>();

            // index counts cells row by row. With total 8 (2×4 grid) and number 5, row 0 passes
            // indices 0–3, then row 1 reaches 5 at j=1, giving the cell starting at longitude π/2
            // and latitude π/2. If number is at or beyond the cell count, this loop assigns no
            // mesh.
            for (int i = 0; i < iMax; i++)
            {
                if(index > number)
                {
                    break;
                }
                for (int j = 0; j < jMax; j++)
                {
                    if(index == number)
                    {
                        filter.mesh = SphereGenerator.CreateSphere(radius, 64, 64, j * jIncrement, jIncrement, i * iIncrement, iIncrement);
                        index++;
                        break;
                    }
                    index++;
                }
            }
            go.AddComponent<MeshRenderer>();
            go.AddComponent<ReverseNormals>();
            go.GetComponent<Renderer>().material.shader = shader;
            ProgressScreen.showProgress(progressKey, 100);
            // Repeat wrapping is set here only for slices; the other paths leave wrapMode as
            // loaded.
            texture.wrapMode = TextureWrapMode.Repeat;
            go.GetComponent<Renderer>().material.mainTexture = texture;
            OnDestroyListener odl = go.AddComponent<OnDestroyListener>();
            odl.onDestroy = () => {
                destroyTexture(go);
            };

            return go;
        }

        /// <summary>
        /// The true flag turns any call to this method into a compile error.
        /// </summary>
        [Obsolete("Not needed anymore", true)]
        Texture2D createTexture(int dimX, int dimY, FileX[] filePaths) {
            Texture2D tDest = null;

            List<byte[]> bytesList = new List<byte[]>();
            foreach(FileX file in filePaths)
            {
                bytesList.Add(File.ReadAllBytes(file.path));
            }

            // Every image is assumed to be the size of the first, since that size sets both the
            // destination size and each copy block.
            Texture2D tSrc = new Texture2D(2, 2);
            tSrc.LoadImage(bytesList[0]);
            int imageWidth = tSrc.width;
            int imageHeight = tSrc.height;
            tDest = new Texture2D(dimX * imageWidth, dimY * imageHeight);

            int imageIndex = 0;
            for (int i = 0; i < dimY; i++)
            {
                for (int j = 0; j < dimX; j++)
                {
                    tSrc.LoadImage(bytesList[imageIndex]);
                    // Texture rows count from the bottom, so grid row i goes to (dimY-i-1). With
                    // dimY 2 and 100×50 images, image (i=1, j=1) lands at x=100, y=0.
                    tDest.SetPixels32(j * imageWidth, (dimY - i - 1) * imageHeight, imageWidth, imageHeight, tSrc.GetPixels32());
                    imageIndex++;
                }
            }
            tDest.Apply();

            return tDest;
        }
    };
};

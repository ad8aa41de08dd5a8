/*
 * Decodes JPEG files into rows of interleaved three-byte RGB pixels, encodes such row arrays back
 * to JPEG, and crops, resizes and rotates them. Decoding goes through ByteArrayLoader, which
 * collects the rows and passes the full array to a callback when writing ends; encoding feeds rows
 * to the compressor through RawImageLoader. Images whose longer side exceeds MAX_TEXTURE_GPU_SIZE
 * are scaled so that side equals the limit, keeping the aspect ratio. Rotation round-trips through
 * Texture2D objects that the code destroys afterwards.
 */
using System;
using System.IO;
using BitMiracle.LibJpeg;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RenraVo.SimpleUi.Util {
	static class JpgHelper {
		public const int MAX_TEXTURE_GPU_SIZE = 4096;

		/// <summary>
		/// Column offsets are multiplied by 3 because each pixel takes three bytes. For example,
		/// wStart 2 and width 4 copy bytes 6 to 17 of rows hStart to hStart+height-1; a rectangle
		/// reaching past the source throws IndexOutOfRangeException.
		/// </summary>
		public static byte[][] getImageArea(byte[][] img, int wStart, int hStart, int width, int height) {
			int wFromInChannels = wStart * 3;

			byte[][] result = new byte[height][];
			for (int i = hStart; i < hStart + height; i++) {
				byte[] row = new byte[width * 3];
				for (int j = wFromInChannels; j < wFromInChannels + (width * 3); j++) {
					row[j - wFromInChannels] = img[i][j];
				}

				result[i - hStart] = row;
			}

			return result;
		}

		/// <summary>
		/// Decompress drives the ByteArrayLoader. Its result delegate disposes the decoder and
		/// closes the stream before handing the rows to callback, and the using block disposes the
		/// stream again when Decompress returns.
		/// </summary>
		public static void loadImageFile(this FileX imageFile, Action<byte[][]> callback) {
			using (Stream input = File.Open(imageFile.path, FileMode.Open)) {
				Jpeg jpeg = new Jpeg();
				jpeg.Decompress(input, new ByteArrayLoader(jpeg, delegate(byte[][] img) {
					jpeg.Dispose();
					input.Close();
					callback(img);
				}));
			}
		}

		[Obsolete("Use saveImageFileAsync instead")]
		internal static bool saveImageFile(FileX targetFile, byte[][] img) {
			MemoryStream output = new MemoryStream();

			Jpeg jpeg = new Jpeg();
			jpeg.Compress(new RawImageLoader(img), output);
			File.WriteAllBytes(targetFile.path, output.ToArray());
			output.Close();
			jpeg.Dispose();

			return true;
		}

		/// <summary>
		/// Returns true as soon as the task is started, before any file is written. The task
		/// creates the parent directory first, and OnSaved is reached only through the success
		/// handler.
		/// </summary>
		public static bool saveImageFileAsync(this FileX targetFile, byte[][] img, UnityEngine.Events.UnityAction<FileX> OnSaved = null) {
			new Future<FileX>().setTask(() => {
				targetFile.parentDir.createDirIfNeeded();
				MemoryStream output = new MemoryStream();

				Jpeg jpeg = new Jpeg();
				jpeg.Compress(new RawImageLoader(img), output);
				File.WriteAllBytes(targetFile.path, output.ToArray());
				output.Close();
				jpeg.Dispose();
				return targetFile;
			}).OnSuccess(file => {
				if(OnSaved != null){ OnSaved(file); }
			}).startTask();

			return true;
		}

		/// <summary>
		/// Obsolete with error set to true, so any call to this or saveImageFileV2 fails to
		/// compile.
		/// </summary>
		[Obsolete("Use saveImageFileAsync instead", true)]
		internal static bool saveImageFileV1(FileX targetFile, byte[][] img) {
			SampleRow[] rows = new SampleRow[img.Length];
			for (int i = 0; i < img.Length; i++) {
				rows[i] = new SampleRow(img[i], img[i].Length / 3, 8, 3);
			}

			JpegImage image = new JpegImage(rows, Colorspace.RGB);
			FileStream outStream = File.Create(targetFile.path);
			image.WriteJpeg(outStream);

			outStream.Close();
			return true;
		}

		[Obsolete("Use saveImageFileAsync instead", true)]
		internal static bool saveImageFileV2(FileX targetFile, byte[][] img) {
			MemoryStream output = new MemoryStream();

			Jpeg jpeg = new Jpeg();
			jpeg.Compress(new RawImageLoader(img), output);

			byte[] jpegBytes = output.ToArray();

			// A 1×1 texture is enough because LoadImage replaces its size with that of the decoded
			// JPEG.
			Texture2D texture = new Texture2D(1, 1);
			texture.LoadImage(jpegBytes);

			byte[] bytes = texture.EncodeToJPG();

			File.WriteAllBytes(targetFile.path, bytes);

			output.Close();
			jpeg.Dispose();
			texture.destroy();

			return true;
		}

		/// <summary>
		/// The caller owns the returned texture and must destroy it, as RotateImage does.
		/// </summary>
		internal static Texture2D GetTexture2DFromImg(byte[][] img){
		
			MemoryStream output = new MemoryStream();		
			Jpeg jpeg = new Jpeg();
			
			jpeg.Compress(new RawImageLoader(img), output);			
			byte[] jpegBytes = output.ToArray();			
			Texture2D texture = new Texture2D(1, 1);
			
			texture.LoadImage(jpegBytes);

			return texture;
		}

		/// <returns>The resized image referenced by onResizedImg or new file (null if not resized!)</returns>
		public static void getResizedImageTextureGPU(FileX sourceImg, Action<FileX> onResizedImg) {
			// The size check runs inside the load callback, so onResizedImg gets either a new
			// resized file or sourceImg itself when no side exceeds the limit.
			loadImageFile(sourceImg, delegate(byte[][] imageRAW) {
				FileX result = getResizedImageTextureGPU(sourceImg, imageRAW);
				if(onResizedImg != null){ onResizedImg(result); }
			});
		}

		private static FileX getResizedImageTextureGPU(FileX sourceImg, byte[][] imageRAW) {
			int height = imageRAW.Length;
			int width = imageRAW[0].Length / 3;
			FileX result;

			if (Mathf.Max(height, width) > MAX_TEXTURE_GPU_SIZE) {
				// The divider is the long side over the short side. For 8000×6000 it is 1.333,
				// giving 4096×3072. For a 5000×5000 square neither side is strictly larger, so
				// both become 4096/1 = 4096.
				float devider = width > height ? ((float) width) / height : height / ((float) width);

				byte[][] resizedImage = resizeImage(imageRAW,
					width > height ? MAX_TEXTURE_GPU_SIZE : (int) (MAX_TEXTURE_GPU_SIZE / devider),
					height > width ? MAX_TEXTURE_GPU_SIZE : (int) (MAX_TEXTURE_GPU_SIZE / devider)
				);

				// Appends "_resized.jpg" to the source's full path and writes there synchronously.
				result = new FileX(sourceImg.getFullPath() + "_resized.jpg");

				saveImageFile(result, resizedImage);
			} else {
				result = sourceImg;
			}

			return result;
		}

		/// <summary>
		/// The pixels are JPEG-encoded into a texture, rotated, then encoded again before being
		/// written to targetImg.
		/// </summary>
		public static void RotateImage(byte[][] image,FileX targetImg){
			Texture2D imgTexture = GetTexture2DFromImg(image);
			Texture2D rotatedImgTexture = RotateTexture(imgTexture);
			byte[] bytes = rotatedImgTexture.EncodeToJPG();
			File.WriteAllBytes(targetImg.path, bytes);
			imgTexture.destroy();
			rotatedImgTexture.destroy();
		}

		public static Texture2D RotateTexture(Texture2D image){
			// Width and height are swapped for the quarter turn, and the target has no mipmaps.
			Texture2D rotatedImage = new Texture2D(image.height, image.width, image.format,false);
			Color32[] texColors = image.GetPixels32(0);
			texColors = RotateTextureGrid(texColors, image.width, image.height);
			rotatedImage.SetPixels32(texColors);
			rotatedImage.Apply();
			return rotatedImage;
		}
		
		/// <summary>
		/// Source pixel (x, y) moves to column y and row wid-1-x of a grid hi pixels wide. With wid
		/// 3 and hi 2, source (0, 0) lands at index 0 + 2·2 = 4, which is row 2, column 0.
		/// </summary>
		public static Color32[] RotateTextureGrid(Color32[] tex, int wid, int hi)
		{
			Color32[] ret = new Color32[wid * hi];
			
			for (int y = 0; y < hi; y++)
			{
				for (int x = 0; x < wid; x++)
				{
					ret[y + (wid -1 -x) * hi] = tex[x + y * wid];
				}
			}
			return (ret);
		}

		/// <summary>
		/// width and height are target sizes in pixels; the work is done by resizeBilinearRGB.
		/// </summary>
		public static byte[][] resizeImage(byte[][] img, int width, int height) {
			int origHeight = img.Length;
			int origWidth = img[0].Length;

			byte[][] result = resizeBilinearRGB(img, width, height);
			return result;
		}

		private static byte[][] resizeBilinearRGB(byte[][] rgb, int newW, int newH) {
			byte[][] result = new byte[newH][];
			int x, y;
			int origWidth = rgb[0].Length / 3;
			int origHeight = rgb.Length;

			// Using size minus one keeps every sample inside the source. y_ratio·i is at most
			// (H-1)(newH-1)/newH, which is below H-1, so row y+1 always exists.
			float x_ratio = ((float) (origWidth - 1)) / newW;
			float y_ratio = ((float) (origHeight - 1)) / newH;
			float x_diff, y_diff, blue, red, green;

			for (int i = 0; i < newH; i++) {
				result[i] = new byte[newW * 3];

				for (int j = 0; j < newW*3-2; j+=3) {
					// j is a byte index, so x is roughly a source byte offset that modifier snaps
					// back to a pixel start. With x_ratio 0.5 and j 9, x is 4, remain is 1, and
					// x+modifier is 3, which is pixel 1.
					x = (int) (x_ratio * j);
					y = (int) (y_ratio * i);
					// The weight is the fraction of the source pixel position (j / 3 pixels in), not of the byte position.
					x_diff = (x_ratio * j / 3) - x / 3;
					y_diff = (y_ratio * i) - y;

					int remain = x % 3;
					int modifier = 0;
					if (remain == 0) {
						modifier = 0;
					} else if(remain == 1) {
						modifier = -1;
					} else if(remain == 2) {
						modifier = -2;
					}
					// Offsets 0, 1 and 2 are this pixel's red, green and blue, and offsets 3, 4
					// and 5 are those of the pixel to its right; row y+1 supplies the two pixels
					// below.
					red = rgb[y][x + modifier] * (1 - x_diff) * (1 - y_diff) +
					      rgb[y][(x + 3) + modifier] * x_diff * (1 - y_diff) +
					      rgb[(y + 1)][x + modifier] * y_diff * (1 - x_diff) +
					      rgb[(y + 1)][(x + 3) + modifier] * (x_diff * y_diff);

					// The four weights sum to one, so the blend stays within 0..255 and the cast
					// only truncates the fraction.
					result[i][j] = (byte) red;


					blue = rgb[y][(x + 2) + modifier] * (1 - x_diff) * (1 - y_diff) +
					       rgb[y][(x + 5) + modifier] * x_diff * (1 - y_diff) +
					       rgb[(y + 1)][(x + 2) + modifier] * y_diff * (1 - x_diff) +
					       rgb[(y + 1)][(x + 5) + modifier] * (x_diff * y_diff);

					result[i][j + 2] = (byte) blue;


					green = rgb[y][(x + 1) + modifier] * (1 - x_diff) * (1 - y_diff) +
					        rgb[y][(x + 4) + modifier] * x_diff * (1 - y_diff) +
					        rgb[(y + 1)][(x + 1) + modifier] * y_diff * (1 - x_diff) +
					        rgb[(y + 1)][(x + 4) + modifier] * (x_diff * y_diff);

					result[i][j + 1] = (byte) green;
				}
			}

			return result;
		}

		/// <summary>
		/// Applies the same scaling rule as getResizedImageTextureGPU but returns the rows without
		/// saving them, or null when no side exceeds the limit.
		/// </summary>
		internal static byte[][] GetResizeByteArray(FileX pickedFile,byte[][] imageRAW)  {
			byte[][] resizedImage=null;
			int height = imageRAW.Length;
			int width  = imageRAW[0].Length/3;
		
			if(Mathf.Max(height,width) > MAX_TEXTURE_GPU_SIZE) {
						
				float devider = width > height ? ((float) width)/ height : height / ((float)width);
						
				resizedImage = resizeImage(imageRAW,
							width > height ? MAX_TEXTURE_GPU_SIZE : (int)(MAX_TEXTURE_GPU_SIZE/ devider),
							height > width ? MAX_TEXTURE_GPU_SIZE : (int)(MAX_TEXTURE_GPU_SIZE/ devider)
							);
			}
			return resizedImage;
		}
	}

	/// <summary>
	/// Receives decoded rows in order. BeginWrite sizes the row array from the decompressor's
	/// output height, each ProcessPixelsRow stores the passed array at the next index, and EndWrite
	/// passes the filled array to onResult.
	/// </summary>
	class ByteArrayLoader : IDecompressDestination {
		private byte[][] img;
		private int pos;
		private Jpeg jpg;
		private Action<byte[][]> onResult;

		public ByteArrayLoader(Jpeg jpeg, Action<byte[][]> onResult) {
			this.jpg = jpeg;
			this.onResult = onResult;
		}

		public void SetImageAttributes(LoadedImageAttributes parameters) {
		}

		public Stream Output {
			get { return null; }
		}

		public void BeginWrite() {
			int height = jpg.ClassicDecompressor.Output_height;
			int width = jpg.ClassicDecompressor.Output_width;
			img = new byte[height][];
		}

		public void ProcessPixelsRow(byte[] row) {
			img[pos] = row;
			pos++;
		}

		public static byte[] combineChannelsToSingleInt(byte[] row) {
			byte[] arr = new byte[row.Length/3];
			for (int index = 0; index < arr.Length; index++) {
				int val = row[index] << 16 & 0xff0000 | (row[index+1]<<8 & 0x00ff00) | (row[index+2] & 0x0000ff) ;
				arr[index] = (byte) (val);
			}
			return arr;
		}


		public void EndWrite() {
			onResult(img);
		}

		[Obsolete("Only for documentation", true)]
		public static int[] resizeBilinearARGB(int[] argb, int w, int h, int w2, int h2) {
			int[] result = new int[w2 * h2];
			int A, B, C, D, x, y, index, offset = 0;
			float x_ratio = ((float) (w - 1))/w2;
			float y_ratio = ((float) (h - 1))/h2;
			float x_diff, y_diff, blue, red, green;
			for (int i = 0; i < h2; i++) {
				for (int j = 0; j < w2; j++) {
					x = (int)(x_ratio * j);
					y = (int)(y_ratio * i);
					x_diff = (x_ratio * j) - x;
					y_diff = (y_ratio * i) - y;
					// A is pixel (x, y) in the row-major array, B the pixel to its right, C the
					// pixel below and D the pixel below and right.
					index = (y * w + x);                
					A = argb[index];
					B = argb[index + 1];
					C = argb[index + w];
					D = argb[index + w + 1];  

					// blue element
					// Yb = Ab(1-w)(1-h) + Bb(w)(1-h) + Cb(h)(1-w) + Db(wh)
					blue = (A & 0xff) * (1 - x_diff) * (1 - y_diff) +  (B & 0xff) * (x_diff) * (1 - y_diff) + 
					       (C & 0xff) * (y_diff) * (1 - x_diff)   +  (D & 0xff) * (x_diff * y_diff);

					// green element
					// Yg = Ag(1-w)(1-h) + Bg(w)(1-h) + Cg(h)(1-w) + Dg(wh)
					green = ((A >> 8) & 0xff) * (1 - x_diff) * (1 - y_diff) + ((B >> 8) & 0xff) * (x_diff) * (1 - y_diff) + 
					        ((C >> 8) & 0xff) * (y_diff) * (1 - x_diff)    + ((D >> 8) & 0xff) * (x_diff * y_diff);

					// red element
					// Yr = Ar(1-w)(1-h) + Br(w)(1-h) + Cr(h)(1-w) + Dr(wh)
					red = ((A >> 16) & 0xff) * (1 - x_diff) * (1 - y_diff) + ((B >> 16) & 0xff) * (x_diff) * (1 - y_diff) + 
					      ((C >> 16) & 0xff) * (y_diff) * (1 - x_diff)     + ((D >> 16) & 0xff) * (x_diff * y_diff);

					result[offset++] = 
						(int) (((255 << 24) |   // hardcoded alpha
						        ((int)red << 16) & 0xff0000) |
						       (((int)green << 8) & 0xff00) |
						        ((int)blue));
				}
			}
			return result;
		}

		private static bool equal(byte[] a, byte[] b) {
			for (int i = 0; i < a.Length; i++) {
				if (a[i] != b[i]) {
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Serves the rows to the compressor one per GetPixelRow call. Width is the first row's length
	/// divided by 3. BeginRead must come first, because m_currentRow starts at -1.
	/// </summary>
	class RawImageLoader : IRawImage {
		private byte[][] m_img;
		private int m_currentRow = -1;


		internal RawImageLoader(byte[][] img) {
			m_img = img;
		}

		#region IRawDataWriter implementation

		public int Width {
			get { return m_img[0].Length / 3; }
		}

		public int Height {
			get { return m_img.Length; }
		}

		public Colorspace Colorspace {
			get { return Colorspace.RGB; }
		}

		public int ComponentsPerPixel {
			get { return 3; }
		}

		public void BeginRead() {
			m_currentRow = 0;
		}

		public byte[] GetPixelRow() {
			return m_img[m_currentRow++];
		}

		public void EndRead() {
		}

		#endregion
	}
}

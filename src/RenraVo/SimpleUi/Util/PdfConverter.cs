using System;
using System.IO;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RenraVo.SimpleUi.Util {
	class PdfConverter {
		/// <summary>
		/// A static field rather than a constant, so it can be changed at run time.
		/// </summary>
		internal static int PDF_RESOLUTION = 3000;// 300dpi

		// Renders the first page to <name>.jpg in the temp file cache (longer side PDF_RESOLUTION px) in the
		// background; onConverted gets the JPEG on the main thread.
		public static void convertToJpg(FileX pdf, Action<FileX> onConverted) {
			new Future<FileX>().setTask(() => {
				var bytes = pdf.readAllBytes();
				var size = PDFtoImage.Conversion.GetPageSize(bytes, 0, null);
				var dpi = (int)Math.Round(PDF_RESOLUTION * 72f / Math.Max(1f, Math.Max(size.Width, size.Height)));
				var jpg = new FileX(LoadProjectExtension.getTempFileCacheFolder(), pdf.GetFileNameWithoutExtension() + ".jpg");
				PDFtoImage.Conversion.SaveJpeg(jpg.path, bytes, 0, null, new PDFtoImage.RenderOptions(Dpi: dpi));
				return jpg;
			}).OnSuccess(onConverted).startTask();
		}
	}

	static class ImageConverter {
		// Re-encodes an image (e.g. PNG) as <name>.jpg beside it, on the main thread; onConverted gets the JPEG.
		public static void convertToJpg(FileX image, Action<FileX> onConverted) {
			MainThread.Invoke(() => {
				var tex = IO.loadTextureFromFile(image, false);
				if (tex == null) return;
				var jpg = new FileX(image.parentDir, image.GetFileNameWithoutExtension() + ".jpg");
				var saved = IO.saveTextureAsJpg(tex, jpg);
				tex.destroy();
				if (saved) onConverted(jpg);
			});
		}
	}
}

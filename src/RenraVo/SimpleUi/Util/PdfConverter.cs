using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RenraVo.SimpleUi.Util {
	class PdfConverter {
		/// <summary>
		/// A static field rather than a constant, so it can be changed at run time.
		/// </summary>
		internal static int PDF_RESOLUTION = 3000;// 300dpi
	}
}

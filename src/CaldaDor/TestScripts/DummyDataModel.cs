/*
 * Builds dummy slides, floorplan entries and photo files for tests. Slides are created inside a
 * given container with floorplan or 360 defaults, and the two photo helpers copy an image into a
 * SphereV3_ folder under the project folder and return the copy.
 */
using System;
using System.Collections.Generic;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;

namespace CaldaDor.TestScripts {
	public static class DummyDataModel {
		public static Slide createFloorplanSlide(SlideContainer sc) {
			var slide = new Slide(sc);
			slide.slideName = "blub blud";
			slide.setDefaultFloorplanSlideAttributes();
			// Starts with an empty hotspot list, so entries such as those from getFloorplanItem
			// can be added.
			slide.floorplanDetails.hotspotsV2 = new List<FloorplanItem>();
			return slide;
		}

		public static Slide getChildFloorplanSlide(SlideContainer sc, Slide floorplanSlide) {
			var slide = getSlide(sc);
			floorplanSlide.setPositionOnFp(new Float4(0.5f, 0.5f,0.5f, 1f), floorplanSlide);

			return slide;
		}

		public static Slide getSlide(SlideContainer sc) {
			var slide = new Slide(sc);
			slide.slideName = "blub blud child";
			slide.setDefault360SlideAttributes();
			slide.markerV3 = new MarkerV3();
			return slide;
		}

		/// <summary>
		/// returns the copied photo located @sphere/[copied file] 
		/// </summary>
		public static FileX getSlideMarkerPhoto(Project proj, Slide slide, FileX dummyPhoto) {
			// Example: a dummy photo pano.jpg gives the marker name marker1_pano, the folder
			// SphereV3_marker1_pano and the result SphereV3_marker1_pano/pano.jpg.
			slide.markerV3.name = "marker1_" + dummyPhoto.GetFileNameWithoutExtension();
			var sphereDir = new FileX(proj.getProjectFolder(), "SphereV3_" + slide.markerV3.name).createDirIfNeeded();
			var res = new FileX(sphereDir, dummyPhoto.getFileName());
			dummyPhoto.copyTo(res);
			// The source photo is removed after copying, so each dummy photo serves one call.
			dummyPhoto.aEx_delete(true);
			return res;
		}

		public static FloorplanItem getFloorplanItem(Slide slide) {
			var entry = new FloorplanItem();
			// The entry points at the slide only through its sId, placed at 0.2, 0.2.
			entry.sId = slide.sId;
			entry.x = 0.2f;
			entry.y = 0.2f;
			return entry;
		}


		/// <summary>
		/// copies the given photo to sphere/[newGeneratedFileName].jpg and returns that full file
		/// </summary>
		public static FileX getPhotoSphere(FileX projectFolder, FileX placeholderPhoto) {
			// The name comes from the current Unix time, and the folder name keeps the .jpg
			// ending, giving SphereV3_img<t>.jpg/img<t>.jpg; unlike getSlideMarkerPhoto, the
			// placeholder is kept.
			var fileName = "img" + DateTime.Now.toUnixTimestamp() + ".jpg";
			var sphereDir = new FileX(projectFolder, "SphereV3_" + fileName).createDirIfNeeded();
			var res = new FileX(sphereDir, fileName);
			placeholderPhoto.copyTo(res);
			return res;
		}
	}
}

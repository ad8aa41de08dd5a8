/*
 * Builds a small tour in code: two floorplan sheets, room slides, and two child slides under the
 * first room, each with a fresh clone of the placeholder photo. It then saves the tour and queues
 * its processing tasks. A final task on the same processing queue asks the container for files the
 * project no longer uses and deletes them, and the container status is refreshed before each
 * queued task starts.
 */
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;
using CaldaDor.DataModel;
using CaldaDor.UI;
using UnityEngine;
using ZentaFen;
using GalroLia.TestScripts.Util;
using GalroLia;
using CaldaDor.TestScripts;
using RenraVo.SimpleUi;
using CaldaDor;
using UnityEngine.UI;

public class UnusedFilesTest : MonoBehaviour {

	public void Start() {

		SlideContainer sc = new SlideContainer();
		FileX floorplanPhoto = ReplaceHelper.newClone(ReplaceHelper.getPlaceholderPhotoFile().path);

		Debug.Log("floorplanPhoto=" + floorplanPhoto);
		Project proj = new Project();
		// newProject replaces both the project and the container through its out parameters, so
		// the instances created just above are not used further.
		TourManager.newProject( floorplanPhoto, out proj, out sc, "Master Blub");

		Slide firstSheet = sc.getFloorplanSlides()[0];


		Slide firstRoomSlide = DummyDataModel.getChildFloorplanSlide(sc, firstSheet);
		FileX firstRoomPhoto = DummyDataModel.getSlideMarkerPhoto( proj,firstRoomSlide, getRandomPhoto() );
		firstRoomSlide.addRelatedPhoto(firstRoomPhoto);
		firstRoomSlide.markerV3.name = firstRoomPhoto.getFileName();
        // The list is reset here, so the two child slides added below are the room's only nodes.
        firstRoomSlide.slideNodes = new List<Slide>();

		Slide firstTTChild = DummyDataModel.getSlide(sc);
		FileX firstTTChildPhoto = DummyDataModel.getSlideMarkerPhoto( proj,firstTTChild, getRandomPhoto() );
		firstTTChild.addRelatedPhoto(firstTTChildPhoto);
		firstTTChild.markerV3.name = "1st tt child_" +  firstTTChildPhoto.getFileName();
        firstRoomSlide.slideNodes.Add(firstTTChild);

        Slide secondTTChild = DummyDataModel.getSlide(sc);
		FileX secondTTChildPhoto = DummyDataModel.getSlideMarkerPhoto(proj, secondTTChild, getRandomPhoto() );
		secondTTChild.addRelatedPhoto(secondTTChildPhoto);
		secondTTChild.markerV3.name =  "2nd tt child_" + secondTTChildPhoto.getFileName();
        firstRoomSlide.slideNodes.Add(secondTTChild);


		TourManager.addAdditionalSheet(ReplaceHelper.newClone(ReplaceHelper.getPlaceholderPhotoFile().path), proj, sc, "2nd Master Sheet");

		// The second sheet is read at index 1, so it is expected to follow the first in
		// getFloorplanSlides.
		Slide secondMasterSheet = sc.getFloorplanSlides()[1];

		Slide firstRoomSlide2 = DummyDataModel.getChildFloorplanSlide(sc, secondMasterSheet);
		FileX firstRoomSlide2Photo = DummyDataModel.getSlideMarkerPhoto( proj,firstRoomSlide2, getRandomPhoto() );
		firstRoomSlide2.addRelatedPhoto(firstRoomSlide2Photo);
		firstRoomSlide2.markerV3.name = firstRoomPhoto.getFileName();
		secondMasterSheet.slideNodes.Add(firstRoomSlide2);

		Debug.Log("firstRoomSlide: " + firstRoomSlide.markerV3.name);
		Debug.Log("firstTTChild: " + firstTTChild.markerV3.name);
		Debug.Log("secondTTChild: " + secondTTChild.markerV3.name);

		// The first room is attached to its sheet only here, just before the container is saved to
		// its unzipped slides file.
		firstSheet.slideNodes.Add(firstRoomSlide);
		IO.saveToJsonFile(proj.getSlideContainer(), LoadProjectExtension.getSlideContainerFileUnzipped(proj));

		FutureQueue<bool> q = HoloUploadHelper.instance().getProcessingQueue();

		List<Slide> allChangedSlides = new List<Slide>();
		allChangedSlides.Add(firstRoomSlide);
		allChangedSlides.Add(firstTTChild);
		allChangedSlides.Add(secondTTChild);
		allChangedSlides.Add(firstRoomSlide2);
		// Only the four slides listed get processing tasks; the sheets themselves are not in the
		// list.
		HoloUploadLogicV2.createAllProcessingTasks(sc, allChangedSlides, q );

		q.onStartingNextTask = () => {
			sc.updateStatus(proj, null);
		};

		// This task is queued after the processing tasks, and start() is called on the queue that
		// addTask returns.
		q.addTask(() => {

			HashSet<FileX> unused = sc.getUnusedFiles(proj);
			unused.ForEach( x => x.aEx_delete(true) );


            secondTTChild.markerV3.slices.ForEach(s =>
            {
                s.localSources.ForEach(ls =>
                {
                });
            });

            firstRoomSlide2.markerV3.slices.ForEach(s =>
            {
                s.localSources.ForEach(ls =>
                {
                });
            });

            return true;
		}, m => {

			Debug.Log("done test");


		}, null).start();

	}


	/// <summary>
	/// Each call returns a new clone of the placeholder photo, so every slide gets its own file.
	/// </summary>
	private FileX getRandomPhoto() {
		FileX p = ReplaceHelper.newClone(ReplaceHelper.getPlaceholderPhotoFile().path);
		return p;
	}


}

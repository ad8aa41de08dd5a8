/*
 * Once the logged-in user is available, builds a test project from a folder of JPEGs the user can
 * reach, fills its slide container with randomly placed slides, uploads it and shares its link; if
 * the photos are missing, it opens that folder instead.
 */
using System;
using System.Collections.Generic;
using ZentaFen;
using CaldaDor.Controller;
using CaldaDor.DataModel;
using CaldaDor.UI;
using CaldaDor;
using RenraVo;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(SimpleUiScreen))]
public class TourUploadTest : MonoBehaviour
{
    const int numberOfWayoints = 5;

	void Start()
	{
        var screen = gameObject.aEx_GetOrAddComponent<SimpleUiScreen>();

        UserManager.Instance.getLoggedInUser(screen, (HoloUser obj) =>
        {
            // Generation waits for the login callback and then for the next update.
            MonoCommandFactory.execOnNextUpdate(this, generateHoloTest);
        });
    }

    void generateHoloTest()
    {
        var parentDir = IO.getFolderForUserFriendlyInteraction("HolosToUpload");
        var jpg1x1Path = new FileX(parentDir, "1x1.jpg", true);
        var jpg4x2Path = new FileX(parentDir, "1x1.jpg", true);
        if (jpg1x1Path.exists && jpg4x2Path.exists)
        {
            var p = new Project();

            var sc = TourManager.newProject(jpg1x1Path);
            p._jwSlideContainer = sc;
            sc.setSlides(createRandomSlides(sc, numberOfWayoints, jpg4x2Path));

            // The share URL is built from p once the upload callback runs.
            UploadHoloV3.startUploadingJWProject(p, (Project proj) => ShareHelper.shareUrl(LoadProjectExtension.getShareUrlForHolo(p), null, "Share.."));
        }
        else
        {
            ShareHelper.openFile(parentDir);
        }
    }

    /// <summary>
    /// Builds n slides whose IDs run from 1 to n, each at a random x and z from
    /// UnityEngine.Random.value and a fixed y of 0.005, named by ID, e.g. "3. Room", and holding
    /// one photo.
    /// </summary>
    private List<Slide> createRandomSlides(SlideContainer t, int n, FileX waypointPhoto)
    {
        var res = new List<Slide>();
        for (int i = 0; i < n; i++)
        {
            var s = new Slide(t);
            s.setDefault360SlideAttributes();
            var positionOnFpSub = new Float4();
            positionOnFpSub.x = UnityEngine.Random.value;
            positionOnFpSub.y = 0.005f;
            positionOnFpSub.z = UnityEngine.Random.value;
            s.sId = res.Count + 1;
            s.setPositionOnFp(positionOnFpSub);
            s.setTimeStamp(DateTime.Now);
            s.slideName = "" + s.sId + ". Room";
            s.setLocalPhotosForMarkerV3(new List<LocalMarkerV3Photo>() { new LocalMarkerV3Photo(waypointPhoto) });
            res.Add(s);
        }
        return res;
    }
}

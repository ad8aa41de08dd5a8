using System;
using RenraVo.SimpleUi.Util;
using CaldaDor.UI;
using UnityEngine;
using ZentaFen;
using CaldaDor.DataModel;
using CaldaDor;
using Ionic.Zip;
using CaldaDor.TestScripts;
using RenraVo.SimpleUi;
using GalroLia;

namespace GalroLia.TestScripts.Util {
    /// <summary>
    /// Load test data into newly created projects folder.
    /// Test to make sure the layout is correct in the editor.
    /// All filepathes within the slides.json of the project will be updated to an absolute version.
    /// 
    /// The basic format of a slide.json is the 'old' BC1600 format.
    /// </summary>    
    public class MinimalTestArabellaBasic : MonoBehaviour {

        /// <summary>
        /// Gets the MainThread instance early so it exists before Start's callbacks use it.
        /// </summary>
        void OnEnable() {

            MainThread hackToEnsureMainThread = MainThread.getInstance();

        }

#pragma warning disable CS0618
        // Use this for initialization
        void Start() {

            this.validateHoloplayerNotInScene();
            gameObject.aEx_GetOrAddComponent<JobWalkStart>();

            // The login callback can arrive outside the normal update flow, so the work is
            // deferred to the next Update on this object.
            HoloRestHelper.loginWithEmailPw("tester.basic@mail.example", "<password>", (bool loggedIn, HoloUser user) => {
                MonoCommandFactory.execOnNextUpdate(gameObject,() => {

                    // A failed login (null user) silently does nothing.
                    if (user != null) {
                        UserManager.Instance.loggedInUser = user;

                        Debug.Log("logged in user: " + UserManager.Instance.loggedInUser);
                        Debug.Log("isUserLoggedIn: " + UserManager.Instance.isUserLoggedIn());

                        FileX projectsFolder = UnitTestsHelper.getProjectsFolder();
                        // The old projects folder is moved out of the way so that only the
                        // extracted test zips make up the projects.
                        UnitTestsHelper.renameExistingProjectsFolder(); //leads to empty projects folder
                        if (projectsFolder.exists) {
                            // Stops before extracting, so test data is never mixed into existing
                            // projects.
                            throw new Exception("There was still a projects folder found, but it should have been moved");
                        }

                        // Only zips from MinimalTestsArabellaBasic are extracted; otherwise this
                        // matches the other Arabella scripts.
                        FileX testProjectFolders = UploadTestsHelper.getFolderContainingAllTestAssets().getChild("MinimalTestsArabellaBasic",true);
                        MinimalTestHelper.extractAllTestProjectZipsToProjectFolder(testProjectFolders);

                        // Must run after extraction, since it only scans the projects folder for
                        // slides.json files.
                        MinimalTestHelper.fixAllLocalFilePathesInProjectsFolder();

                    }

                },1,1); //after 1 frame wait and after unwinding the current callstack
            });
        }
#pragma warning restore CS0618

        [Obsolete]
        private void validateHoloplayerNotInScene() {


        }


    }
}

using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using CaldaDor.UI;
using UnityEngine;
using ZentaFen;
using CaldaDor.DataModel;
using CaldaDor;
using Ionic.Zip;
using RenraVo.SimpleUi;
using CaldaDor.TestScripts;
using GalroLia;

namespace GalroLia.TestScripts.Util {
    /// <summary>
    /// Collection of helper methods to act as a black box tests for JobWalk.
    /// </summary>    
    public static class MinimalTestHelper  {

        /// <summary>
        /// Sets a fixed modifiedAt in epoch milliseconds and marks the project Synced, so it looks
        /// the same on every run.
        /// </summary>
        private static void resetProjectLastModifiedDate(FileX parentDir) {
            FileX projectDescr = parentDir.getChild("projectDescr.json",true);
            Project p = projectDescr.loadJsonFile<Project>();
            p.modifiedAt = 1485997260000;
            p.status = HoloStatus.Synced;
            IO.saveToJsonFile(p, projectDescr);
            Debug.Log("Done reseting date for a synced proj.");
        }

        /// <summary>
        /// Takes all zips in the given folder and extracts their files into the currently created projects folder.
        /// It is assumed you 'loginWithToken' successfully first.
        /// </summary>
        /// <param name="minimalTestProjects"></param>
        public static void extractAllTestProjectZipsToProjectFolder(FileX minimalTestProjects) {

            // A missing folder is created and opened so zips can be dropped in. Nothing is
            // extracted on that run.
            if (!minimalTestProjects.exists) {
                minimalTestProjects.createDirIfNeeded().openFile();
            }

            FileX projectsFolder = UnitTestsHelper.getProjectsFolder();

            List<FileX> allFiles = minimalTestProjects.getChildren();
            allFiles.ForEach(f => {
                // The extension is compared case-insensitively, so "ZIP" matches. Files with other
                // extensions are skipped.
                if ("zip".Equals(f.extension.ToLower())) {
                    Debug.Log("unzip into folder: " + projectsFolder);
                    // All zips unpack into the same projects folder, so entries with the same
                    // paths from different zips collide.
                    ZipHelper.unzip(f, projectsFolder);
                }
            });

        }

        /// <summary>
        /// Filename is 'slides.json' by default for zips coming out of JW, but lets be generic about this
        /// </summary>
        private static void collectSlideContainerFiles(HashSet<FileX> allSlideContainerFiles, FileX folder) {

            // Recurses through every subfolder. The HashSet keeps each file only once.
            List<FileX> allChildren = folder.getChildren();
            foreach (FileX f in allChildren) {
                if (f.isDirectory()) {
                    collectSlideContainerFiles(allSlideContainerFiles, f);

                } else {
                    // Despite the summary above, only files named "slides.json" (any case) are
                    // collected.
                    if ("slides.json".Equals(f.name.ToLower())) {
                        allSlideContainerFiles.Add(f);
                    }
                }
            }
        }


        /// <summary>
        /// After the unzip all filepathes for the slides and the corresponding floorplan are still pointing
        /// to the filepaths before extraction.
        /// -> Therefore we need to replae them in all found slides.json with the extracted filepaths
        /// </summary>
        public static void fixAllLocalFilePathesInProjectsFolder() {


            //first find all slideContainer files
            HashSet<FileX> allSlideContainerFiles = new HashSet<FileX>();

            FileX projectsFolder = UnitTestsHelper.getProjectsFolder();
            if (!projectsFolder.exists) {
                throw new Exception("Projects folder not found, should have been created by the unzip logic of this test");
            }

            collectSlideContainerFiles(allSlideContainerFiles, projectsFolder);

            foreach (FileX f in allSlideContainerFiles) {

                SlideContainer sc = f.loadJsonFile<SlideContainer>();

                // Only the project whose container name is exactly "Do not delete this Holo" gets
                // its descriptor reset.
                if (sc.containerFileName.Equals("Do not delete this Holo")) {
                    resetProjectLastModifiedDate(f.parentDir);
                }

                // Every container is saved again, whether or not it changed.
                IO.saveToJsonFile(sc, f);

            }

        }

    }
}

/*
 * On start, writes registry entries under HKEY_CLASSES_ROOT that make holoviewer.exe, in the
 * folder above the Unity data folder, the open command for .holoproj files. It then logs the first
 * command-line argument, if there is one.
 */
using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class OpenFileTests : MonoBehaviour
{

    // Use this for initialization
    private  void Start()
    {
        MainThread.getInstance();
        
        var activeProject = new FileX(Application.dataPath);
        {
            // configure app to open holoproj

            var testFilePath = activeProject.parentDir + @"/holoviewer.exe";
            // Registry command paths use backslashes, so the forward slashes in Unity's path are
            // converted.
            var binaryLocation = testFilePath.Replace("/", "\\");

            var registryCmd = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"holoviewer.exe\shell\Open\Command");
            // The default value becomes the quoted exe path followed by a quoted %1, so paths with
            // spaces stay intact; Windows replaces %1 with the file being opened.
            registryCmd.SetValue(string.Empty, @"""" + binaryLocation + @""" ""%1""");
            registryCmd.Close();

            // Associate the .holoproj file extension with holoviewer
            var ofWith = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@".holoproj\OpenWithProgids");
            ofWith.SetValue(@"holoviewer.exe", string.Empty);

            string myDocsPath = "";
            var args = System.Environment.GetCommandLineArgs();
            if (args.Length >= 2) // args[0] is application name
            {
                myDocsPath = args[1];

                Log.e("DONE: " + myDocsPath);
            }
        }
    }
}

/*
 * Prepares and launches an application update. RunUpdate empties a fixed temp folder and copies
 * the application's Update folder into it. It then starts the setup executable from that temp
 * folder, passing the application directory as an argument. The setup thus runs from the temp
 * folder rather than from the application directory.
 */
using System;
using BelsaTra.Utils;
using System.IO;
using System.Diagnostics;

namespace IxroVex.Utils
{
    public class EasyUpdateHelper
    {
        private static EasyUpdateHelper instance = null;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static EasyUpdateHelper Instance
        {
            get {
                if (instance == null)
                {
                    instance = new EasyUpdateHelper();
                }
                return instance;
            }
        }

        private bool isUpdating;

        private EasyUpdateHelper()
        { }

        public bool RunUpdate()
        {
            var result = true;
            // While an update is in progress, a further call returns true without doing anything.
            // isUpdating is reset afterwards, also after a failure.
            if (!isUpdating)
            {
                isUpdating = true;

                try
                {
                    var myTempFolder = GetTempFolderForUpdate();

                    // make an empty folder in temp
                    EnsureEmptyFolder(myTempFolder);

                    // copy all contents of "Update" folder to temp folder
                    GenUtils.XCopy(Path.Combine(GenUtils.GetAppDir(), "Update"), myTempFolder);
                    // result only reports whether the setup process started, not whether the
                    // update succeeded. Any exception during preparation gives false.
                    result = StartUpdateProcess(myTempFolder);
                }
                catch (System.Exception)
                {
                    result = false;
                }

                isUpdating = false;
            }

            return result;
        }

        private string GetTempFolderForUpdate()
        {
            return Path.Combine(Path.GetTempPath(), "TormeraUpdate");
        }

        /// <summary>
        /// Deleting recursively first removes files from an earlier run. Failures are swallowed, so
        /// the copy may go into a folder that still holds old content.
        /// </summary>
        private void EnsureEmptyFolder(string folder)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                Directory.CreateDirectory(folder);
            }
            catch(Exception)
            {
                // no appropriate reaction possible;
            }
        }

        private bool StartUpdateProcess(string myTempFolder)
        {
            try
            {
                var updateStarter = new Process();
                updateStarter.StartInfo.FileName = Path.Combine(myTempFolder, "TormeraSetup.exe");
                updateStarter.StartInfo.WorkingDirectory = myTempFolder;
                // The app directory is quoted so a path with spaces stays one argument, giving
                // -update:"<app dir>".
                updateStarter.StartInfo.Arguments = string.Format(@"-update:""{0}""", GenUtils.GetAppDir());

                return updateStarter.Start();
            }
            catch(Exception)
            {
                return false;
            }
        }
    }
}

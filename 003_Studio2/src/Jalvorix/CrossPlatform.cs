using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Jalvorix
{
    public class CrossPlatform
    {
        // Fun fact: https://forum.unity.com/threads/Application.persistentDataPath-on-windows-returns-data-beginning-lowercases.307815/
        // Folders in the windows will not be case sensitive. so you dont need to worry about that.
        // The reason I need to normalize is because mac os uses forward slash where as windows uses backslash
        public static readonly char PathSeparator = System.IO.Path.DirectorySeparatorChar;

        /// <summary>
        /// Open a file selection panel.
        /// </summary>
        /// <param name="path">Path of folder where the directory should start.</param>
        /// <param name="extension">Extension filter for the file. Leave empty to grab all files. Eg. fbx or cs. no dots.</param>
        public static string SelectSingleFile(string path = "", string extension = "")
        {
            var path_selected = "";
            var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Select File", path, extension, false);
            if (paths != null && paths.Length > 0)
            {
                path_selected = paths[0];
            }

            return path_selected;
        }
        
        public static string SelectSingleFile(string path = "", SFB.ExtensionFilter[] extensions = null)
        {
            var path_selected = "";
            var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Select File", path, extensions, false);
            if (paths != null && paths.Length > 0)
            {
                path_selected = paths[0];
            }

            return path_selected;
        }

        public static string SelectDirectory(string defaultPath)
        {
            var folder = string.Empty;
            var selectedFolder = SFB.StandaloneFileBrowser.OpenFolderPanel("Title", defaultPath, false);

#if !UNITY_WEBGL
            if(selectedFolder == null || selectedFolder.Length == 0)
                return string.Empty;

            folder = selectedFolder[0];
            
            if(string.IsNullOrWhiteSpace(folder))
                return string.Empty;
            
            if (System.IO.Directory.Exists(folder))
                return folder;
#endif

            return string.Empty;
        }

        // This function is mostly used when you want to open directory where a file resides.
        private static void OpenInExplorer(string path)
        {
#if UNITY_STANDALONE_OSX
            Process.Start("open", path);
#elif UNITY_STANDALONE_WIN
            Process.Start(path);
#else
            Debug.Log("Open in Explorer not implemented for this Platform");
#endif
        }

        private static void RevealInFinder(string path)
        {
            var isFolder = false;
            var parameter = path.Replace("\\", "/");
            if (System.IO.Directory.Exists(parameter))
            {
                isFolder = true;
            }

            if (!parameter.StartsWith("\""))
            {
                parameter = "\"" + parameter;
            }

            if (!parameter.EndsWith("\""))
            {
                parameter = parameter + "\"";
            }

            var argument = (isFolder ? "" : "-R ") + parameter;
            Process.Start("open", argument);
        }

        public static string Path(params string[] path)
        {
            var stringBuilder = new StringBuilder();
            foreach (var p in path)
            {
                stringBuilder.Append(p).Append(PathSeparator);
            }

            stringBuilder.Length--;
            return stringBuilder.ToString();
        }
        
        public static string PathPersistentData(params string[] path)
        {
            var completePath = new string[path.Length + 1];
            completePath[0] = Application.persistentDataPath.Replace('/', PathSeparator);
            System.Array.Copy(path, 0, completePath, 1, path.Length);
            return Path(completePath);
        }

        public static string NormalizePathSeprator(string path)
        {
            return path.Replace('/', PathSeparator);
        }

        public static void OpenFolder(string path)
        {
            OpenInExplorer(path);
        }

        public static void CreateFolderIfNotExist(string path)
        {
             
            if(!DoesPathDriveExist(path, out var pathDrive))
                throw new System.IO.IOException($"Drive {pathDrive} not found");
            
            if(!Entities.Abstractions.Helper.IO.IOHelper.DirectoryExists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static bool DoesPathDriveExist(string path, out string pathDrive)
        {
            var drives = DriveInfo.GetDrives();
            pathDrive = "";
            pathDrive = System.IO.Path.GetPathRoot(NormalizePathSeprator(path));
            
            foreach (var drive in drives)
            {
                if (drive.Name.Contains(pathDrive))
                {
                    return true;
                }
            }

            return false;
        }

        public static void OpenFile(string path)
        {
            try
            {
                Process.Start(path);
            }
            catch (System.Exception e)
            {
                // Forward the exception message to the logger and notifications panel
                Entities.Persistence.Notifications.NotificationSystem.Log($"File could not be found", Entities.Persistence.Notifications.NotificationType.ERROR);
                Logger.GetLogger<CrossPlatform>().Error(e, "Failed to open file at {Path}", path);
                
            }
        }
    }
}

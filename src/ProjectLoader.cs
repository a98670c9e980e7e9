/*
 * Keeps local project copies as JSON under the app's persistent data folder: SaveProject writes
 * what LoadProject later parses, and DeleteProject removes the whole folder. The paths are
 * recomputed on each call, so a changed persistent data path takes effect at once.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace SaveSystem
{
    // A local project is a folder named after its source, holding its data file.
    public static class ProjectLoader
    {
        public static string IMAGEPOOL_DIR_PATH => Path.Combine(Application.persistentDataPath, "imagepool");
        public static string PROJECTS_DIR_PATH => Path.Combine(Application.persistentDataPath, "projects");

        private static string DataFile(string projectSrc) => Path.Combine(PROJECTS_DIR_PATH, projectSrc, "project.json");

        // Null when the project is not on this device.
        public static ProjectData LoadProject(string projectSrc)
        {
            string file = DataFile(projectSrc);
            return File.Exists(file) ? JsonConvert.DeserializeObject<ProjectData>(File.ReadAllText(file)) : null;
        }

        public static void SaveProject(string projectSrc, ProjectData data)
        {
            // The project's folder may not exist yet, and File.WriteAllText throws when the folder
            // is missing, so the folder is created first.
            Directory.CreateDirectory(Path.GetDirectoryName(DataFile(projectSrc)));
            File.WriteAllText(DataFile(projectSrc), JsonConvert.SerializeObject(data));
        }

        public static void DeleteProject(string projectSrc)
        {
            string dir = Path.GetDirectoryName(DataFile(projectSrc));
            // The recursive delete also removes any other files in the project's folder; when
            // there is no folder, nothing happens.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }
}

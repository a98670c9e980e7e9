using System;
using System.Collections.Generic;
using System.IO;

public static class ProjectList
{
    public static event Action OnProjectsReloaded;

    // Free bytes of the drive that holds the local projects folder; 0 when that cannot be told.
    public static long GetAvailableDiskSpaceBytes()
    {
        try
        {
            return new DriveInfo(Directory.CreateDirectory(SaveSystem.ProjectLoader.PROJECTS_DIR_PATH).FullName).AvailableFreeSpace;
        }
        catch (Exception) { return 0; }
    }

    // The one place that sets each entry's state from the local copies; listeners rebuild after it.
    public static void Reload(List<ProjectListData> projects)
    {
        foreach (var p in projects)
        {
            ProjectData local = SaveSystem.ProjectLoader.LoadProject(p.projectSrc);
            if (local == null) p.versionState = default;
            else p.versionState = local.projectVersion < p.projectData.projectVersion ? VersionState.BehindRemote : VersionState.UpToDate;
        }
        OnProjectsReloaded?.Invoke();
    }
}

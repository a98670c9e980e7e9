using System.IO;

public static class AssetLoader
{
    // The pooled file that ProjectGrid.SaveThumbnailLocally writes, or null while there is none.
    public static string GetImageFileFromSrc(string src)
    {
        string path = Path.Combine(SaveSystem.ProjectLoader.IMAGEPOOL_DIR_PATH, src, src + ".png");
        return File.Exists(path) ? path : null;
    }
}

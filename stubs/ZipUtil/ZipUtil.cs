// Stand-in for the ZipUtil plugin (global namespace): unpacks a zip file with SharpZipLib.
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

public static class ZipUtil
{
    /// <summary>Extracts every entry of the zip under exportFolder, making folders and overwriting files.</summary>
    public static void Unzip(string zipFilePath, string exportFolder)
    {
        Directory.CreateDirectory(exportFolder);
        new FastZip().ExtractZip(zipFilePath, exportFolder, FastZip.Overwrite.Always, null, null, null, false);
    }
}

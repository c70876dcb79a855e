using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// GameDataManager is the main handler for loading data in the game
// Each data handler should implement the IDataHandler interface and
// Added to 'handlers'
//
// Note: the data manager exists per scene, so if an object may persist between scenes, it should
// use 'MonoSingletonMultiScene' which persists the data between scene loads.
public class GameDataManager : MonoSingletonMultiScene<GameDataManager>
{
  // Scene specific data handlers
  public MonoBehaviour[] handlers;

  // List of all data files
  List<string> files;

  /// <summary>
  /// Only the persisting instance loads data, so handlers run once.
  /// </summary>
  void Start()
  {
    // Only the object that persists between scene loads handlers data
    if(!isInstance)
      return;

    // First construct a list of all data files, because we cannot parse directory
    // contents on the Android platform (not that we'd need this for that platform)
    files = new List<string>();

    // Load data file
    TextAsset fileList = Resources.Load<TextAsset>("Data/files");
    if (fileList != null)
    {
      // Split on any common line ending, so files.txt works whichever platform wrote it.
      string[] newLineSplit = fileList.text.Split(new string[] { "\r\n", "\n", "\r" }, System.StringSplitOptions.RemoveEmptyEntries);
      foreach (string str in newLineSplit)
      {
        // Lowercased so folder matching in GetFilesInFolder is case-insensitive; callers get
        // lowercase names.
        files.Add(str.ToLower());
      }
    }
     
    // Data handlers that persist between scene loads are only handled by current instance
    // However scene handlers are loaded per scene type
    foreach (MonoBehaviour behavior in handlers)
    {
      IDataHandler dataHandler = behavior as IDataHandler;
      if (dataHandler != null)
        dataHandler.LoadFiles();
    }
  }

  public string[] GetFilesInFolder(string path, string extension)
  {
    // Gather all matching file names
    List<string> matches = new List<string>();
    // The path should end with '/', or files in folders with a longer name that shares the prefix
    // would match.
    path = path.ToLower();

    foreach (string fileName in files)
    {
      // Ignore files that aren't in given folder
      if (!fileName.StartsWith(path) || !fileName.EndsWith(extension))
        continue;

      // Ignore sub folders' files
      string relativePath = fileName.Remove(0, path.Length);
      // Any remaining slash means a subfolder, which is left out.
      if (relativePath.IndexOf('/') >= 0)
        continue;

      matches.Add(fileName);
    }

    return matches.ToArray();
  }

  /// <summary>
  /// Rebuilds files.txt from the Resources/Data tree on disk; needs the project folder, so it only
  /// works in the editor.
  /// </summary>
  public static void UpdateDataFileList()
  {
    DirectoryInfo info = new DirectoryInfo(Path.Combine("./Assets/Resources", "Data/"));

    List<string> files = new List<string>();
    GetFilesInDirectory(info, "Data/", files);

    string filePath = Path.Combine("./Assets/Resources", "Data/");
    filePath = Path.Combine(filePath, "files.txt");

    File.WriteAllLines(filePath, files.ToArray());
  }

  static void GetFilesInDirectory(DirectoryInfo info, string basePath, List<string> output)
  {
    FileInfo[] fileInfos = info.GetFiles();
    foreach (FileInfo fileInfo in fileInfos)
    {
      // Unity .meta files are not data and are not listed.
      if (fileInfo.Name.EndsWith(".meta"))
        continue;

      string fileName = basePath + fileInfo.Name;
      output.Add(fileName.ToLower());
    }

    DirectoryInfo[] subDirs = info.GetDirectories();
    foreach (DirectoryInfo subDir in subDirs)
    {
      string subBasePath = Path.Combine(basePath, subDir.Name) + "/";
      GetFilesInDirectory(subDir, subBasePath, output);
    }
  }
}

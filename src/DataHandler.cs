using UnityEngine;
using System;

using System.Collections.Generic;
using System.Xml;
using Extensions;

/// <summary>
/// Base for XML data loaders: parses the listed files and folder files, then sums the CRC32 of
/// those that parsed.
/// </summary>
public abstract class DataHandler<T> : MonoSingletonMultiScene<T>, IDataHandler where T : MonoBehaviour
{
  // Set file name, without extension, relative to '/resources/Data'
  // Multiple data files may be set which will be loaded in the given order
  public string[] dataFiles;

  // In order to load files from subfolders, set path to directory here
  // Each folder may contain multiple files, every filename is expected to end on .xml
  public string dataPath;

  // Folder and filenames are to be given assuming root folder is "Assets/Resources/Data"
  public string[] ignoreFromChecksum;

  protected abstract void ParseXml(XmlDocument document, string fileName);

  List<string> loadedFiles;

  Dictionary<string, UInt32> fileChecksums;
  UInt32 dataChecksum = 0;
  public UInt32 checksum { get { return dataChecksum; } }

  public virtual void LoadFiles()
  {
    // Prefixes in place, so a second LoadFiles call would prefix again and stop matching.
    for (int i = 0; i < ignoreFromChecksum.Length; i++)
    {
      ignoreFromChecksum[i] = "Data/" + ignoreFromChecksum[i];
    }

    loadedFiles = new List<string>();
    fileChecksums = new Dictionary<string, UInt32>();
    dataChecksum = 0;

    foreach (string fileName in dataFiles)
    {
      // Files that fail to load or parse are left out of the checksum.
      if (ParseFile("Data/" + fileName))
        CalcuateChecksum("Data/" + fileName);
    }

    if (!string.IsNullOrEmpty(dataPath))
    {
      // Make sure settings manager is created to cache data path
      SettingsManager tmpManager = Singleton<SettingsManager>.CreateInstance();

      string[] files = MonoSingletonMultiScene<GameDataManager>.instance.GetFilesInFolder("Data/" + dataPath, ".xml");

      foreach (string fileName in files)
      {
        if (ParseFile(fileName))
          CalcuateChecksum(fileName);
      }
    }
  }

  protected bool ParseFile(string fileName)
  {
    XmlDocument xmlDoc = new XmlDocument();

    try
    {
      // Everything after the first dot is dropped to get the Resources path, so names must not
      // have other dots.
      TextAsset asset = Resources.Load<TextAsset>(fileName.Split('.')[0]);

      xmlDoc.LoadXml(asset.text);
    }
    catch (Exception ex)
    {
      Debug.LogError("[" + GetType() + "] Failed to load data file '" + fileName + "', exception: " + ex);
      return false;
    }

    try
    {
      ParseXml(xmlDoc, fileName);
    }
    catch (Exception ex)
    {
      Debug.LogError("[" + GetType() + "] Failed to parse data file '" + fileName + "', exception: " + ex);
      return false;
    }
    return true;
  }

  void CalcuateChecksum(string fileName)
  {
    loadedFiles.Add(fileName);

    if (ignoreFromChecksum.Contains(fileName))
      return;

    Crc32 crc32 = new Crc32();
    UInt32 fileChecksum = 0;

    TextAsset asset = Resources.Load<TextAsset>(fileName.Split('.')[0]);
    fileChecksum = Crc32.Compute(asset.bytes);

    // Plain sum, wrapping on overflow; order does not matter, but swapped contents between files
    // would go unnoticed.
    dataChecksum += fileChecksum;
    // Add throws if the same file is listed twice.
    fileChecksums.Add(fileName, fileChecksum);
  }
}

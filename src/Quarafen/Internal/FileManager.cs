/*
 * Keeps downloaded ad videos as files in a "Quarafen" folder under the app's persistent data path
 * and tracks each file by its md5 key in a static map. Initialize must run first, because it sets
 * the folder path that every file name is built from and deletes files left from earlier sessions.
 * WriteAdToFile stores the bytes and records the file, GetFileLocation looks its path up, and
 * DeleteAdFromDisk removes both the file and its entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Quarafen.Internal
{
    public class FileManager : MonoBehaviour
    {
        private static Dictionary<string, FileInfo> md5ToFiles = new Dictionary<string, FileInfo> ();
        
        private const string QUARAFEN_SUBDIRECTORY = "Quarafen";

        private static string _persistentDataDirectoryPath = null;
        
        public static string WriteAdToFile(string md5, byte[] bytes, System.Action errorCallback)
        {

            try
            {
                string adPath = GetFilePathFromAdId(md5);

                QuarafenLogger.LogDebug("Writing ad to file at: " + adPath);

                // FileMode.Create replaces any existing file of the same name.
                using (FileStream adStream = new FileStream(adPath, FileMode.Create))
                {
                    adStream.Write(bytes, 0, bytes.Length);
                }

                FileInfo adFileInfo = new FileInfo(adPath);
                // Add throws on an md5 already in the map; the catch then returns null even though
                // the file has been written.
                md5ToFiles.Add(md5, adFileInfo);
                return adFileInfo.FullName;
            }
            catch (Exception e)
            {
                QuarafenLogger.LogError("Error writing ad to file: " + e.Message);
                return null;
            }
        }
        
        public static void Initialize()
        {
            _persistentDataDirectoryPath = Application.persistentDataPath + "/" + QUARAFEN_SUBDIRECTORY;
            
            DirectoryInfo dirInfo = Directory.CreateDirectory(_persistentDataDirectoryPath);

            // Delete all existing files. Don't want them hanging out between sessions.
            FileInfo[] files = dirInfo.GetFiles();

            foreach (FileInfo file in files)
            {
                QuarafenLogger.LogDebug("Deleting cached file: " + file.FullName);
                file.Delete();
            }
        }
        
        public static void DeleteAdFromDisk(string md5)
        {
            // An unknown md5 makes the indexer throw before anything is deleted.
            string filePath = md5ToFiles[md5].FullName;

            QuarafenLogger.LogDebug("Deleting file: " + filePath);
            File.Delete(filePath);
            md5ToFiles.Remove(md5);
        }
        
        public static string GetFileLocation(string md5)
        {
            if (md5ToFiles.ContainsKey(md5))
            {
                return md5ToFiles[md5].FullName;
            }

            // Null tells the caller that no file was recorded for this key.
            return null;
        }

        private static string GetFilePathFromAdId(string adId)
        {
            // Hyphens become underscores and ".mp4" is appended, e.g. "ab-12" gives
            // ".../Quarafen/ab_12.mp4".
            return string.Format("{0}/{1}{2}", _persistentDataDirectoryPath, adId.Replace('-', '_'), ".mp4");
        }
    }
}

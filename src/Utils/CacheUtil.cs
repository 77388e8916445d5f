/*
 * Reads, writes and deletes cache files named by paths relative to Application.persistentDataPath.
 * Data can be stored in Binary, JSON or Text format. LoadFromCache and SaveToCache switch on the
 * format and hand off to private helpers, which build the full path and work through ObjectUtil or
 * FileUtil. Both the Binary and JSON helpers serialize through ObjectUtil, so those two formats
 * write the same JSON text. Save helpers catch exceptions and return false instead of throwing.
 */
using System;
using System.IO;
using UnityEngine;

namespace MelleVel.Utils
{
    public static class CacheUtil
    {
        //return path inside Application.persistentDataPath.. it does not include the extension...
        private static string GetCacheFullPath(string path)
        {
            // The relative path is joined with a '/', so "saves/state" becomes persistentDataPath
            // + "/saves/state". Any extension must already be part of the argument.
            return Application.persistentDataPath + "/" + path;
        }

        /// <summary>
        /// Unlike ClearCacheAt, this has no try block, so a failed delete throws to the caller.
        /// </summary>
        public static void RemoveFromCache(string Path)
        {
            var FullPath = GetCacheFullPath(Path);
            if (File.Exists(FullPath))
                File.Delete(FullPath);
        }

        /// <summary>
        /// A format not matched by any case leaves default(T) as the result.
        /// </summary>
        public static T LoadFromCache<T>(string Path, CacheFormat CacheFormat)
        {
            T DefaultValue = default(T);

            switch (CacheFormat)
            {
                case CacheFormat.Binary:
                    DefaultValue = LoadFromCacheBinary<T>(Path);
                    break;
                case CacheFormat.JSON:
                    DefaultValue = LoadFromCacheJSON<T>(Path);
                    return DefaultValue;
                case CacheFormat.Text:
                    // Convert.ChangeType turns the file text into T, for example "42" into 42 when
                    // T is int. T must therefore support conversion from a string.
                    DefaultValue = (T)Convert.ChangeType(LoadFromCacheText(Path), typeof(T));
                    break;
            }

            return DefaultValue;
        }

        /// <summary>
        /// A format not matched by any case returns false. The Text format saves Object.ToString(),
        /// not a serialized form of the object.
        /// </summary>
        public static bool SaveToCache(string Path, object Object, CacheFormat Format)
        {
            bool Success = false;
            switch (Format)
            {
                case CacheFormat.Binary:
                    Success = SaveToCacheBinary(Path, Object);
                    break;
                case CacheFormat.JSON:
                    Success = SaveToCacheJSON(Path, Object);
                    break;
                case CacheFormat.Text:
                    Success = SaveToCacheText(Path, Object.ToString());
                    break;
            }

            return Success;
        }

        /// <summary>
        /// The method first tries to delete the file. If that throws, it renames the file with a
        /// random suffix from 0 to 999 plus ".tmp", so the file is no longer found under this path.
        /// If the rename also fails, the error is swallowed and the file stays where it was.
        /// </summary>
        public static void ClearCacheAt(string Path)
        {
            var FullPath = GetCacheFullPath(Path);

            if (File.Exists(FullPath))
            {
                try
                {
                    File.Delete(FullPath);
                }
                catch
                {
                    // the file probably cant be deleted because the game is running
                    // rename it and it will be deleted at the next start
                    try
                    {
                        File.Move(FullPath, FullPath + "." + UnityEngine.Random.Range(0, 1000) + ".tmp");
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// DeserializeFromFile already returns the default for a missing or empty file. The try
        /// block here also turns any other exception into default(T).
        /// </summary>
        private static T LoadFromCacheBinary<T>(string Path)
        {
            var FullPath = GetCacheFullPath(Path);
            if (File.Exists(FullPath))
            {
                try
                {
                    T ORetVal = ObjectUtil.DeserializeFromFile<T>(FullPath, default(T));
                    return ORetVal;
                }
                catch (Exception)
                {
                    return default(T);
                }
            }

            return default(T);
        }

        private static bool SaveToCacheBinary(string Path, object Object)
        {
            try
            {
                var FullPath = GetCacheFullPath(Path);
                ObjectUtil.SerializeToFile(Object, FullPath);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// FileUtil.WriteAllText deletes any existing file before writing, so the new text fully
        /// replaces the old.
        /// </summary>
        private static bool SaveToCacheText(string Path, string Text)
        {
            var FullPath = GetCacheFullPath(Path);
            try
            {
                FileUtil.WriteAllText(FullPath, Text);
                return true;
            } catch(Exception ex)
            {
                return false;
            }            
        }

        private static bool SaveToCacheJSON(string Path, object Object)
        {
            var FullPath = GetCacheFullPath(Path);
            try
            {
                ObjectUtil.SerializeToFile(Object, FullPath);
                return true;
            } catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the file does not exist, rather than throwing.
        /// </summary>
        private static string LoadFromCacheText(string Path)
        {
            var FullPath = GetCacheFullPath(Path);
            return FileUtil.ReadAllText(FullPath);
        }

        /// <summary>
        /// This helper has no try block of its own. It relies on DeserializeFromFile to catch parse
        /// errors and return default(T).
        /// </summary>
        private static T LoadFromCacheJSON<T>(string Path)
        {
            var FullPath = GetCacheFullPath(Path);
            return ObjectUtil.DeserializeFromFile<T>(FullPath, default(T));
        }
    }
}

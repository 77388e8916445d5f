/*
 * JSON helpers built on Newtonsoft.Json, used for log text, cache files and Resources text assets.
 * Serialization leaves out members that hold their default values. Deserializing from a file or a
 * string returns the caller's default when an exception occurs.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Newtonsoft.Json.Serialization;

namespace MelleVel.Utils
{
    public class ObjectUtil
    {
        public ObjectUtil()
        {

        }

        /// <summary>
        /// Primitives use ToString and everything else is turned into JSON, so 5 gives "5" and the
        /// string hi gives "\"hi\"", because string is not a primitive. If serialization throws,
        /// the exception message is returned in its place.
        /// </summary>
        public static string ObjectToString(object obj)
        {
            if (obj == null)
                return "null";

            if (obj.GetType().IsPrimitive)
                return obj.ToString();

            try
            {
                return JsonConvert.SerializeObject(obj);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        public static void SerializeToFile(object obj, string filePath)
        {
            FileUtil.WriteAllText(filePath, Serialize(obj));
        }

        /// <summary>
        /// Loads a TextAsset from a Resources path. When no asset is found, it returns default(T).
        /// </summary>
        public static T DeserializeFromResource<T>(string v)
        {
            var txtAsset = Resources.Load<TextAsset>(v);
            if (txtAsset != null)
                return Deserialize<T>(txtAsset.text, default(T));

            return default(T);
        }

        /// <summary>
        /// A missing or empty file returns Default before any parsing is attempted.
        /// </summary>
        public static T DeserializeFromFile<T>(string filePath, T Default)
        {
            string fileText = FileUtil.ReadAllText(filePath);
            if (string.IsNullOrEmpty(fileText))
                return Default;

            try
            {
                T ret = Deserialize<T>(fileText, Default);
                return ret;
            }
            catch (Exception e)
            {
                return Default;
            }
        }

        /// <summary>
        /// DefaultValueHandling.Ignore drops members equal to their defaults, such as 0, false or
        /// null, so an object whose only field is 0 is written as {}.
        /// </summary>
        public static string Serialize(object v)
        {            
            return JsonConvert.SerializeObject(v, new JsonSerializerSettings {
                DefaultValueHandling = DefaultValueHandling.Ignore,                
            }); ;
        }

        /// <summary>
        /// Each error raised during parsing is passed to the Error handler. An exception that still
        /// escapes the parser makes the method return Default.
        /// </summary>
        public static T Deserialize<T>(string v, T Default = default(T))
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(v, new JsonSerializerSettings {                    
                    Error = (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e) =>
                    {
                        Diagnostics.LogError2($"ERROR DESERIALIZING: {e.ErrorContext.Error.Message}");
                    },                    
                });
            } catch(Exception ex)
            {
                return Default;
            }
        }
    }
}

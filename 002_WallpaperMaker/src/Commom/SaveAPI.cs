/*
 * Stores objects as JSON text files in the config folder, one file per SaveType value, each named
 * after its enum member, and reads them back.
 */
using System.IO;
using Wallpaper.Model;
using Newtonsoft.Json;

namespace Wallpaper.Maker.Commom
{
    public class SaveAPI
    {
        /// <summary>
        /// 存储到本地文件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="obj"></param>
        public static void Save<T>(SaveType name, T obj)
        {
            var str = JsonConvert.SerializeObject(obj);
            // Overwrites any earlier file for the same SaveType. The config folder must already
            // exist, which PathHelper.Initialize ensures.
            File.WriteAllText(Path.Combine(PathHelper.ConfigDirectory, name.ToString()), str);
        }

        /// <summary>
        /// 读取本地文件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        public static T Read<T>(SaveType name)
        {
            if (File.Exists(Path.Combine(PathHelper.ConfigDirectory, name.ToString())))
            {
                // A missing file gives default(T), which is null for reference types; malformed
                // JSON throws from the deserializer.
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(PathHelper.ConfigDirectory, name.ToString())));
            }
            return default(T);
        }
    }
}

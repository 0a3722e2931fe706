using Newtonsoft.Json;
using System;
using System.IO;

namespace Utils
{
    public static class IO
    {
        public static string Serialize(object obj, bool indented)
        {
            return JsonConvert.SerializeObject(obj, indented ? Formatting.Indented : Formatting.None);
        }

        /// <summary>
        /// Reads text as a T. Never throws: text that is no T gives ok false and default(T).
        /// With strict, members of the text that T does not have make it unreadable too.
        /// </summary>
        public static T SafeDeserialize<T>(string text, bool strict, out bool ok)
        {
            var settings = new JsonSerializerSettings
            {
                MissingMemberHandling = strict ? MissingMemberHandling.Error : MissingMemberHandling.Ignore
            };

            try
            {
                if (JsonConvert.DeserializeObject(text, typeof(T), settings) is T result)
                {
                    ok = true;
                    return result;
                }
            }
            catch (Exception)
            {
            }

            ok = false;
            return default;
        }

        public static string ReadFile(string path)
        {
            return File.ReadAllText(path);
        }

        public static void WriteFile(string path, string content)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));

            if (!string.IsNullOrEmpty(directory))
                CreateDirectoryIfNotExists(directory);

            File.WriteAllText(path, content);
        }

        public static void CreateDirectoryIfNotExists(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
    }
}

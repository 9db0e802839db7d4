// Project type: hashing and Serializer file helpers.
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Discord
{
    public static class DataUtils
    {
        /// <summary>
        /// The MD5 of the UTF-8 text as 32 lower-case hex digits.
        /// </summary>
        public static string GetMd5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder hex = new StringBuilder(hash.Length * 2);
                for (int i = 0; i < hash.Length; ++i)
                {
                    hex.Append(hash[i].ToString("x2"));
                }
                return hex.ToString();
            }
        }

        /// <summary>
        /// Writes the serializer's bytes to folder/file, creating the folder; false if writing fails.
        /// </summary>
        public static bool SaveSerializerToFile(Serializer serializer, string folder, string file)
        {
            try
            {
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, file), serializer.Bytes);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads folder/file into the serializer for reading; false if the file cannot be read.
        /// </summary>
        public static bool ReadFileToSerializer(Serializer serializer, string folder, string file)
        {
            string path = Path.Combine(folder, file);
            if (!File.Exists(path))
                return false;
            try
            {
                serializer.Bytes = File.ReadAllBytes(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}

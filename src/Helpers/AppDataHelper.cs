using System;
using System.IO;
using Newtonsoft.Json;

namespace LansaLin.Helpers
{
    public static class AppDataHelper
    {
        public const string AppDataFolderName = "LansaLin";
        public const string BinFolderName = "bin";
        public const string UpdateFolderName = "update";
        public const string AppDataTempFolderName = "temp";

        public static readonly string AppDataFolderPath;
        public static readonly string BinFolderPath;
        public static readonly string UpdateFolderPath;
        public static readonly string TempFolderPath;

        /// <summary>
        /// Runs before the first use of any member, so the folders already exist by the time paths
        /// are read.
        /// </summary>
        static AppDataHelper()
        {
            AppDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataFolderName);
            BinFolderPath = Path.Combine(AppDataFolderPath, BinFolderName);
            UpdateFolderPath = Path.Combine(AppDataFolderPath, UpdateFolderName);
            TempFolderPath = Path.Combine(AppDataFolderPath, AppDataTempFolderName);

            Directory.CreateDirectory(BinFolderPath);
            Directory.CreateDirectory(UpdateFolderPath);
            Directory.CreateDirectory(TempFolderPath);
        }

        /// <summary>
        /// A missing file leaves json empty, which Json.NET deserializes to null, as it does the
        /// literal "null". Either way a copy of defaultData is returned. A malformed file throws.
        /// </summary>
        public static T GetData<T>(string fileName, T defaultData) where T : class
        {
            string filePath = Path.Combine(AppDataFolderPath, fileName);

            string json = string.Empty;
            if (File.Exists(filePath))
            {
                json = File.ReadAllText(filePath);
            }

            T obj = JsonConvert.DeserializeObject<T>(json);
            // A copy of the default is returned, so later changes made through it leave the
            // caller's default object as it is.
            if (obj == null) obj = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(defaultData));

            return obj;
        }

        public static void SetData<T>(string fileName, T data)
        {
            Directory.CreateDirectory(AppDataFolderPath);
            string filePath = Path.Combine(AppDataFolderPath, fileName);

            string json = JsonConvert.SerializeObject(data);
            File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// Deletes only top-level files. Subfolders are left in place, and a locked file throws and
        /// stops the loop.
        /// </summary>
        public static void ClearTempFolder()
        {
            string[] files = Directory.GetFiles(TempFolderPath);
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }
    }
}

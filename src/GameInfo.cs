using System.IO;
using System.Runtime.Serialization;
using UnityEngine;

namespace Clock
{
    /// <summary>
    /// Holds the current save data and reads or writes it as "SaveData.sav" under
    /// Application.persistentDataPath.
    /// </summary>
    public static class GameInfo
    {
        const string fileName = "SaveData.sav";

        static GameData _currentData = new GameData();

        public static GameData currentData
        {
            get { return _currentData; }
        }

        static string filePath
        {
            get { return Path.Combine(Application.persistentDataPath, fileName); }
        }

        /// <summary>
        /// Without a save file the current data is kept.
        /// </summary>
        public static void Load()
        {
            if (!File.Exists(filePath))
                return;

            using (FileStream stream = File.OpenRead(filePath))
            {
                _currentData = (GameData)new DataContractSerializer(typeof(GameData)).ReadObject(stream);
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            using (FileStream stream = File.Create(filePath))
            {
                new DataContractSerializer(typeof(GameData)).WriteObject(stream, _currentData);
            }
        }
    }
}

/*
 * Stand-in for the BinaryRage key-value store, which no registry serves: each key is one file in
 * the given folder, holding the value serialized with BinaryFormatter. Insert overwrites the key;
 * Get of an absent key throws FileNotFoundException, an IOException, as ObjectsStorage expects.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace BinaryRage
{
    public static class DB
    {
        public static void Insert<T>(string key, T value, string filelocation)
        {
            Directory.CreateDirectory(filelocation);
            using (var stream = File.Create(Path.Combine(filelocation, key)))
                new BinaryFormatter().Serialize(stream, value);
        }

        public static T Get<T>(string key, string filelocation)
        {
            using (var stream = File.OpenRead(Path.Combine(filelocation, key)))
                return (T)new BinaryFormatter().Deserialize(stream);
        }
    }
}

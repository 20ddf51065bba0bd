using System.IO;
using System.Xml.Serialization;

namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// Base of the classes kept as XML files (catalog manifests, ignore list, reports): saves the
    /// object as its own type and loads it back with <see cref="XmlSerializer"/>.
    /// </summary>
    public class XmlSerialized
    {
        public void SaveToFile(string path)
        {
            XmlSerializer serializer = new XmlSerializer(GetType());
            using (StreamWriter writer = new StreamWriter(path))
            {
                serializer.Serialize(writer, this);
            }
        }

        public static T LoadFromFile<T>(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamReader reader = new StreamReader(path))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}

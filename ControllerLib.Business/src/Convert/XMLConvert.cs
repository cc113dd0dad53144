/*
 * Makes a deep copy by serializing the value to XML in memory and reading it back, so only what
 * XmlSerializer handles (public members) is copied.
 */
using System.IO;
using System.Xml.Serialization;

namespace ControllerLib.Business.Convert
{
    public static class XMLConvert
    {
        /// <summary>
        /// 深拷贝：XML 序列化后再反序列化
        /// </summary>
        public static T DeepCopy<T>(T source)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.Serialize(ms, source);
                // Rewind to the start, or Deserialize would begin reading at the end of the
                // written XML.
                ms.Position = 0;
                return (T)serializer.Deserialize(ms);
            }
        }
    }
}

// Replaces BelsaTra.Utils.XmlSerializerHelper of the maker's BelsaTra.Utils library: XmlSerializer to and from
// text and files. Empty text gives a new, empty object, so callers can use the result at once.
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Text serialization writes no XML declaration and no indentation, while file serialization
    /// creates any missing folder and overwrites the file; both reads replace a null result with a
    /// new T, and a failed file read is logged as a warning and gives a new T unless throwOnError
    /// is set.
    /// </summary>
    public static class XmlSerializerHelper
    {
        public static string SerializeAsText<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            var settings = new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true, Encoding = new UTF8Encoding(false) };
            using (var sw = new StringWriter())
            using (var writer = XmlWriter.Create(sw, settings))
            {
                serializer.Serialize(writer, value);
                writer.Flush();
                return sw.ToString();
            }
        }

        public static T DeserializeFromText<T>(string text) where T : new()
        {
            if (string.IsNullOrWhiteSpace(text))
                return new T();
            var serializer = new XmlSerializer(typeof(T));
            using (var sr = new StringReader(text))
            {
                object result = serializer.Deserialize(sr);
                return result == null ? new T() : (T)result;
            }
        }

        public static void Serialize<T>(T value, string filePath)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            var serializer = new XmlSerializer(typeof(T));
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                serializer.Serialize(stream, value);
            }
        }

        /// <summary>
        /// Reads the object from the XML file. A missing or unreadable file gives a new, empty object, or throws
        /// when throwOnError is set.
        /// </summary>
        public static T Deserialize<T>(string filePath, bool throwOnError) where T : new()
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    if (throwOnError)
                        throw new FileNotFoundException("XML file not found", filePath);
                    return new T();
                }
                var serializer = new XmlSerializer(typeof(T));
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    object result = serializer.Deserialize(stream);
                    return result == null ? new T() : (T)result;
                }
            }
            catch (Exception ex)
            {
                if (throwOnError)
                    throw;
                Logger.Instance().WriteLog(LogLevels.logWARN, "XmlSerializerHelper: cannot read '" + filePath + "': " + ex.Message);
                return new T();
            }
        }
    }
}

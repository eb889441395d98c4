// Stand-in for the host workstation's SDK, which cannot be had: the application root, XML files,
// the data-path time format and enum descriptions.

using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

using PelteTor.Logger;

namespace PelteTor.Common
{
    public static class mConfig
    {
        /// <summary>
        /// The application root. The host sets it; by default it is the program's own folder.
        /// </summary>
        public static string RootPath { get; set; } = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

        public static string GetRootPath()
        {
            return RootPath;
        }

        /// <summary>
        /// Reads an object written by XmlSerializer. With throwOnError a missing or broken file
        /// throws; without it the error is logged and default is returned.
        /// </summary>
        public static T XmlRead<T>(string file, bool throwOnError)
        {
            try
            {
                using FileStream stream = File.OpenRead(file);
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream)!;
            }
            catch (Exception ex) when (!throwOnError)
            {
                Log.Error(ex);
                return default!;
            }
        }

        public static bool XmlWrite(string file, object obj, XmlSerializerNamespaces? namespaces)
        {
            string? dir = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            using StreamWriter writer = new StreamWriter(file, false);
            new XmlSerializer(obj.GetType()).Serialize(writer, obj, namespaces);
            return true;
        }
    }

    public static class SysParams
    {
        /// <summary>
        /// Date-time format used in file and folder names.
        /// </summary>
        public static string DataPathTimeFormat = "yyyyMMddHHmmss";
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The member's [Description], else its name.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}

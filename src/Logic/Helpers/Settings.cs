/*
 * Loads and saves a settings object as XML in a file named after its type, such as
 * AdminSettings.xml.
 */
using System.IO;
using System.Xml.Serialization;

namespace WeltaVan.Logic.Helpers
{
	public static class Settings
	{
		public static T Deserialize<T>()
		{
			var serializer = new XmlSerializer(typeof (T));
			// The path is relative, so the file is read from the current working directory.
			string path = string.Format("{0}.xml", typeof(T).Name);
			using (var reader = new StreamReader(path))
			{
				return (T)serializer.Deserialize(reader);
			}
		}

		public static void Serialize<T>(T obj)
		{
			var serializer = new XmlSerializer(typeof(T));
			string path = string.Format("{0}.xml", typeof(T).Name);
			using (var writer = new StreamWriter(path))
			{
				serializer.Serialize(writer, obj);
			}
		}
	}
}

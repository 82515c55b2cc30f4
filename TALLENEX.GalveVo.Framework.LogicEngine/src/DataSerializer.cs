using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Xml;
using System.IO;
using System.Runtime.Serialization.Json;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	/// <summary>
	/// Used to serialize and deserialize data.
	/// </summary>
	public static class DataSerializer
	{
		/// <summary>
		/// Deserializes the object.
		/// </summary>
		/// <param name="typeName">Name of the type of object found in the serializedString.</param>
		/// <param name="serializedString">The serialized string.</param>
		/// <returns>An object that came from the serializedString</returns>
		public static object DeserializeObject(string typeName, string serializedString)
		{
			// The type name must resolve through Type.GetType; the result is passed straight to
			// the serializer, so an unresolved name fails there.
			Type type = Type.GetType(typeName);

			// Convert string back to a byte array.
			byte[] binarydata = StringToByteArray(serializedString);

			// Default reader quotas apply, so very large or deeply nested documents can be
			// rejected while reading.
			using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(binarydata, new XmlDictionaryReaderQuotas()))
			{
				DataContractSerializer ser = new DataContractSerializer(type);
				// The second argument makes the reader check that the root element matches the
				// contract of the requested type.
				return ser.ReadObject(reader, true);
			}
		}

		/// <summary>
		/// Serializes the object.
		/// </summary>
		/// <param name="value">The Object.</param>
		/// <returns>A string representing the object</returns>
		public static string SerializeObject(object value)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				// Writes text XML encoded as UTF-8, and ByteArrayToString decodes it with UTF-8,
				// so the bytes round-trip through the string form.
				using (XmlDictionaryWriter binaryDictionaryWriter = XmlDictionaryWriter.CreateTextWriter(ms,System.Text.Encoding.UTF8))
				{
					// The serializer uses the runtime type of the value, so a null value throws
					// here.
					DataContractSerializer serializer = new DataContractSerializer(value.GetType());
					serializer.WriteObject(binaryDictionaryWriter, value);
				}

				return ByteArrayToString(ms.ToArray());
			}
		}

		private static string ByteArrayToString(byte[] characters)
		{
			UTF8Encoding encoding = new UTF8Encoding();
			return encoding.GetString(characters);
		}

		/// <summary>
		/// Converts a string into a byte array
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <returns></returns>
		public static byte[] StringToByteArray(string str)
		{
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			return encoding.GetBytes(str);
		}
	}
}

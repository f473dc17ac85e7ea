/*
 * Writes objects to tab-indented XML files or strings using DataContractSerializer, and reads them
 * back as a requested type. The serializers return a bool for success. The deserializers return
 * null on failure and hand back the caught exception through an out parameter.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using System.Text;

namespace Helpers
{
	/// Use the DataContractSerializer class from the System.Runtime.Serialization namespace. 
	static internal class SerializationHelper
	{

		public static bool SerializeDataContractFile(object obj, string xmlFilePath)
		{
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Indent = true;
			xwSettings.IndentChars = "\t";
			XmlWriter xmlWriter = null;
			try
			{
				xmlWriter = XmlWriter.Create(xmlFilePath, xwSettings);
				// The serializer is built from the runtime type, so reading the data back needs
				// that same type as targetType. A null obj throws here, and the method returns
				// false.
				DataContractSerializer serializer = new DataContractSerializer(obj.GetType());
				serializer.WriteObject(xmlWriter, obj);
			}
			catch
			{
				return false;
			}
			finally
			{
				// This runs on failure too, so the file handle is released even though the file
				// may already have been created.
				if (xmlWriter != null)
				{
					xmlWriter.Flush();
					xmlWriter.Close();
				}
			}
			return true;
		}

		public static bool SerializeDataContractString(object obj, out string xml)
		{
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Indent = true;
			xwSettings.IndentChars = "\t";
			XmlWriter xmlWriter = null;
			StringBuilder sb = new StringBuilder();
			try
			{
				xmlWriter = XmlWriter.Create(sb, xwSettings);
				DataContractSerializer serializer = new DataContractSerializer(obj.GetType());
				serializer.WriteObject(xmlWriter, obj);
			}
			catch
			{
				xml = "";
				return false;
			}
			finally
			{
				if (xmlWriter != null)
				{
					xmlWriter.Flush();
					xmlWriter.Close();
				}
			}
			// The StringBuilder is read only after Close, so all buffered output is included. The
			// XML declaration names utf-16 because the writer targets a StringBuilder.
			xml = sb.ToString();
			return true;
		}

		public static object DeserializeDataContractString(string xml, Type targetType, out Exception exception)
		{
			exception = null;
			try
			{
				XmlReader xmlReader = XmlReader.Create(new StringReader(xml));
				DataContractSerializer serializer = new DataContractSerializer(targetType);
				return serializer.ReadObject(xmlReader);
			}
			catch (Exception e)
			{
				exception = e;
				return null;
			}

		}

		public static object DeserializeDataContractFile(string xmlFilePath, Type targetType, out Exception exception)
		{
			exception = null;
			try
			{
				// FileShare.Read lets other readers open the file at the same time, and the using
				// block disposes the stream on every path.
				using (Stream xmlFile = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					DataContractSerializer serializer = new DataContractSerializer(targetType);
					return serializer.ReadObject(xmlFile);
				}
			}
			catch (Exception e)
			{
				exception = e;
				return null;
			}

		}

		/// <summary>
		/// Gives the same result, but any exception is discarded.
		/// </summary>
		public static object DeserializeDataContractFile(string xmlFilePath, Type targetType)
		{
			Exception e;
			return DeserializeDataContractFile(xmlFilePath, targetType, out e);
		}

	}
}

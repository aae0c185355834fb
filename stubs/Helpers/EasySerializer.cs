// Stand-in for the EasySerializer helper script: writes and reads an object's [Serializable] fields with
// DataContractSerializer (BinaryFormatter is gone), the object's type named in the file. A missing file reads as null.
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

public static class EasySerializer
{
    public static void SerializeObjectToFile(object serializableObject, string filePath)
    {
        string folder = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        Type type = serializableObject.GetType();
        using (XmlWriter writer = XmlWriter.Create(filePath, new XmlWriterSettings { Indent = true }))
        {
            writer.WriteStartElement("EasySerializer");
            writer.WriteAttributeString("type", type.FullName + ", " + type.Assembly.GetName().Name);
            new DataContractSerializer(type).WriteObject(writer, serializableObject);
            writer.WriteEndElement();
        }
    }

    public static object DeserializeObjectFromFile(string filePath)
    {
        if (!File.Exists(filePath)) return null;
        using (XmlReader reader = XmlReader.Create(filePath))
        {
            reader.MoveToContent();
            Type type = Type.GetType(reader.GetAttribute("type"), true);
            if (!type.IsDefined(typeof(SerializableAttribute), false)) throw new SerializationException(type + " is not [Serializable]");
            reader.ReadStartElement("EasySerializer");
            return new DataContractSerializer(type).ReadObject(reader);
        }
    }
}

/*
 * Stores and reloads a single DateTime in a file with BinaryFormatter. Reading goes through
 * DateTimeOnlyBinder, so a file that names any other type fails with SerializationException
 * instead of being built.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace OutlookGmailSync.Managers
{
    public class Serializer
    {
        public Serializer()
        {
        }

        public static void SerializeObject(String filename, DateTime objectToSerialize)
        {
            // FileMode.Create replaces an existing file, so only the latest value is kept.
            Stream stream = File.Open(filename, FileMode.Create);
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Serialize(stream, objectToSerialize);
            stream.Close();
        }

        public static DateTime DeSerializeObject(String filename)
        {
            DateTime objectToSerialize;
            // A missing file makes File.Open throw, and nothing here catches it.
            Stream stream = File.Open(filename, FileMode.Open);
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Binder = new DateTimeOnlyBinder();
            objectToSerialize = (DateTime)bFormatter.Deserialize(stream);
            stream.Close();
            return objectToSerialize;
        }

        private sealed class DateTimeOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the type name is compared, and the assembly name is ignored.
                if (typeName == typeof(DateTime).FullName)
                {
                    return typeof(DateTime);
                }

                throw new SerializationException("Unexpected type in file: " + typeName);
            }
        }
    }
}

/*
 * Persists a single DateTime to a file with BinaryFormatter and reads it back, with a binder that
 * refuses every type but DateTime while reading.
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

        public static void SerializeObject(string filename, DateTime objectToSerialize)
        {
            // FileMode.Create overwrites any earlier value stored in the file.
            Stream stream = File.Open(filename, FileMode.Create);
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Serialize(stream, objectToSerialize);
            stream.Close();
        }

        public static DateTime DeSerializeObject(string filename)
        {
            DateTime objectToSerialize;

            // FileMode.Open throws FileNotFoundException when nothing has been saved yet.
            Stream stream = File.Open(filename, FileMode.Open);
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Binder = new DateTimeOnlyBinder();
            objectToSerialize = (DateTime)bFormatter.Deserialize(stream);
            stream.Close();
            return objectToSerialize;
        }

        private sealed class DateTimeOnlyBinder : SerializationBinder
        {
            /// <summary>
            /// Any type name other than System.DateTime aborts deserialization with
            /// SerializationException, so the cast after Deserialize only ever sees a DateTime.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(DateTime).FullName)
                    return typeof(DateTime);
                throw new SerializationException("Unexpected type in serialized data: " + typeName);
            }
        }

    }
}

/*
 * Persists one object to a file with BinaryFormatter through two delegates.
 * GetObjectForSerialization supplies what to save, and SetObjectAfterDeserialization receives what
 * was loaded. Saving and loading lock the same object, so on one instance they never interleave.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Shared.Core
{
	public class BinarySerializableObject
	{
		protected Func<object> GetObjectForSerialization;
		public Action<object> SetObjectAfterDeserialization;

		protected string filePath;

		protected object fileAccessLockObject = new object();

		public BinarySerializableObject() { }

		public BinarySerializableObject(string path)
		{
			this.filePath = path;
		}

		protected virtual void SaveToFile()
		{
			lock (this.fileAccessLockObject)
			{
				// check for file existance
				System.IO.FileMode openMode =
					System.IO.File.Exists(this.filePath) ?
						System.IO.FileMode.Open :
						System.IO.FileMode.Create;

				using (System.IO.FileStream fs =
					new System.IO.FileStream(this.filePath, openMode, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read))
				{
					BinaryFormatter bf = new BinaryFormatter();

					// serialize into binary format
					bf.Serialize(fs, this.GetObjectForSerialization());
				}
			}
		}

		public bool LoadFromFile(Action<Exception> errorCallback = null)
		{
			bool result = true;

			lock (this.fileAccessLockObject)
			{
				// check for file existance
				if (System.IO.File.Exists(this.filePath))
				{
					object loadObject = null;
					System.IO.FileStream fs = null;

					try
					{
						// open file for read
						fs = new System.IO.FileStream(this.filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);

						BinaryFormatter bf = new BinaryFormatter();

						// An empty file skips deserializing and leaves loadObject null.
						if (fs.Length > 0)
						{
							// deserialize file
							fs.Position = 0;
							loadObject = bf.Deserialize(fs);

							fs.Flush();
						}
					}
					catch (Exception ex)
					{
						if (errorCallback != null)
						{
							// The original exception becomes InnerException alongside the file
							// path; without a callback, the false return is the only sign of
							// failure.
							errorCallback(new Exception(string.Format(@"Failed to deserialize file '{0}'.", this.filePath), ex));
						}

						result = false;
					}
					finally
					{
						if (fs != null)
						{
							// cleanup
							fs.Close();
						}
						fs = null;

						// This runs in finally, so the setter receives null for an empty file or a
						// failed read. When the file does not exist it is not called at all, and
						// the method returns true.
						this.SetObjectAfterDeserialization(loadObject);
					}
				}
			}
			return result;
		}
	}
}

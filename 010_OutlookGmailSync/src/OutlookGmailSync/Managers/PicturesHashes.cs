/*
 * Keeps a persisted map from item ids to picture hashes, so an unchanged picture can be recognised
 * by comparing hashes. Each map is stored in its own file under the settings folder's Pictures
 * directory and is cached in a static dictionary by a hash of the source id and contact type. Adds
 * and removals are logged to the console and saved to disk at once through the base class's
 * serialization hooks.
 */
using Shared.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Shared.Constants;

namespace OutlookGmailSync.Managers
{
    public class PicturesHashes : BinarySerializableObject
    {
        public Dictionary<string, string> IdToHash { get; set; }

        public PicturesHashes()
        {
            Initialize();
        }

        public PicturesHashes(string accountDataFilePath)
        {
            Initialize();

            filePath = accountDataFilePath;
            LoadFromFile();
        }

        /// <summary>
        /// Returns null for an unknown id, so callers treat a missing hash as "no stored picture".
        /// </summary>
        public string GetOrDefault(string id)
        {
            if (!IdToHash.ContainsKey(id))
            {
                return null;
            }
            return IdToHash[id];
        }

        /// <summary>
        /// Inserts or overwrites the hash for the id, then rewrites the file.
        /// </summary>
        public void AddUpdateRelation(string id, string hash)
        {
            Console.WriteLine($"{DateTime.Now} : added relation id - {id} :  hash - {hash}");

            if (IdToHash.ContainsKey(id))
            {
                IdToHash[id] = hash;
            }
            else
            {
                IdToHash.Add(id, hash);
            }

            SaveToFile();
        }

        /// <summary>
        /// Removes every id whose stored hash is in the list, including several ids that share one
        /// hash.
        /// </summary>
        public void RemoveRelationsByValue(List<string> hashes)
        {
            RemoveRelationsById(
                IdToHash
                .Where((x) => hashes.Contains(x.Value))
                .Select((x) => x.Key)
                .ToList());
        }

        public void RemoveRelationsById(List<string> ids)
        {

            // An empty list returns early, so nothing is logged and nothing is saved.
            if (ids.Count == 0)
            {
                return;
            }

            foreach (var id in ids)
            {
                Console.WriteLine($"{DateTime.Now} : removed relation id - {id} ");
                IdToHash.Remove(id);
            }

            SaveToFile();
        }

        /// <summary>
        /// Sets up an empty map and the serialization hooks. A deserialized null is replaced by an
        /// empty map, so IdToHash is never null.
        /// </summary>
        private void Initialize()
        {
            IdToHash = new Dictionary<string, string>();
            filePath = string.Empty;

            GetObjectForSerialization = () =>
            {
                return IdToHash;
            };

            SetObjectAfterDeserialization = (obj) =>
            {
                IdToHash = (Dictionary<string, string>)obj;

                if (IdToHash == null)
                {
                    IdToHash = new Dictionary<string, string>();
                }
            };
        }

        private static Dictionary<string, PicturesHashes> mPicturesHashes = new Dictionary<string, PicturesHashes>();

        /// <summary>
        /// The cache key is a hash of the source id joined with the contact type's name and also
        /// names the file &lt;settings&gt;/Pictures/&lt;key&gt;.dat. A cached instance is returned
        /// whatever settingsFolderPath is passed later.
        /// </summary>
        public static PicturesHashes Get(string settingsFolderPath, string sourceId, ContactType type)
        {
            var path = Path.Combine(settingsFolderPath, "Pictures");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            var key = Utility.CreateSHAHash(sourceId + type.ToString());

            if (!mPicturesHashes.ContainsKey(key))
            {
                mPicturesHashes.Add(key, new PicturesHashes(Path.Combine(path, $"{key}.dat")));
            }

            return mPicturesHashes[key];
        }
    }
}

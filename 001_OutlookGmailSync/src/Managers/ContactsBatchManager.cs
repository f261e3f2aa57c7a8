using Newtonsoft.Json.Linq;
using OutlookGmailSync.Core;
using Shared.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// Sends Google contacts batch insert requests using defined criterias to avoid errors, related on JSON request size
    /// </summary>
    public class ContactsBatchManager
    {
        #region Constants

        /// <summary>
        /// Sizes are in kilobytes and compared after flooring. Property counts are compared as
        /// whole numbers.
        /// </summary>
        private const int ONE_KB = 1024;
        private const int YELLOW_SIZE = 120;
        private const int RED_SIZE = 128;
        private const int YELLOW_PROPERTY_COUNT = 490;
        private const int RED_PROPERTY_COUNT = 500;

        #endregion

        #region Properties

        /// <summary>
        /// Lists contains later used batch of contacts, might be insert, update, delete. Insertion to list calculates json size and property count,
        /// and depending on that number adds contact to certain batch
        /// </summary>
        private readonly List<GeneralContact> greenContactBatch;
        private readonly List<GeneralContact> yellowContactBatch;
        private readonly List<GeneralContact> redContactBatch;

        /// <summary>
        /// Lists of contacts to upload, where each list are batch criteria dependent
        /// </summary>
        public IList<GeneralContact> GreenContactBatch => greenContactBatch;
        public IList<GeneralContact> YellowContactBatch => yellowContactBatch;
        public IList<GeneralContact> RedContactBatch => redContactBatch;

        /// <summary>
        /// Total count of contacts in all lists
        /// </summary>
        public int TotalContactCount => greenContactBatch.Count + yellowContactBatch.Count + redContactBatch.Count;

        /// <summary>
        /// Serialization settings to convert json to object
        /// </summary>
        private readonly Newtonsoft.Json.JsonSerializerSettings jsonSettings;

        #endregion

        #region Constructors

        public ContactsBatchManager()
		{
            // Omitting nulls keeps unset fields out of both the byte size and the property count.
            jsonSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            };

            greenContactBatch = new List<GeneralContact>();
            yellowContactBatch = new List<GeneralContact>();
            redContactBatch = new List<GeneralContact>();
		}

        /// <summary>
        /// Adds contact to one of the lists of distinct batches, depending on json request size and property count
        /// </summary>
        /// <param name="contact">Contact to add in the list of distinct batch</param>
        public void Insert(GeneralContact contact)
        {
            // If contact or it's original contact is null, we do not insert empty contact
            if (contact == null || contact.OriginalContact == null)
            {
                // Without an original contact there is nothing to serialize, so the contact is
                // skipped and no batch changes.
                return;
            }

            Int32 propertyCount = 0;
            // Indented output is measured, so whitespace adds to the byte size. Null values are
            // left out by the ignore setting made in the constructor.
            var jsonContact = Newtonsoft.Json.JsonConvert.SerializeObject(contact.OriginalContact, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            
            // Depending on contact json size and property count, it divided to special list
            var jsonObj = JObject.Parse(jsonContact);
            // Top-level properties are counted here. The recursion below adds the nested ones, so
            // a contact with three top-level properties starts at 3.
            propertyCount += jsonObj.Count;
            foreach (var childObj in jsonObj.Children())
            {
                Count(childObj, ref propertyCount);
            }
            // Integer division floors to whole kilobytes, so 122,879 bytes gives 119 and still
            // counts as below the yellow size of 120.
            long contactJsonSize = Encoding.UTF8.GetByteCount(jsonContact) / ONE_KB;

            if (contactJsonSize < YELLOW_SIZE && propertyCount < YELLOW_PROPERTY_COUNT)
            {
                greenContactBatch.Add(contact);
            } else
            {
                // This is reached only when size or count has hit its yellow limit. Either value
                // lying strictly between its yellow and red limits makes the contact yellow.
                if (contactJsonSize > YELLOW_SIZE && contactJsonSize < RED_SIZE || propertyCount > YELLOW_PROPERTY_COUNT && propertyCount < RED_PROPERTY_COUNT)
                {
                    yellowContactBatch.Add(contact);
                } else
                {
                    // Check notes size
                    long notesSize = Encoding.UTF8.GetByteCount(contact.Notes ?? string.Empty) / ONE_KB;
                    ExceptionAgregator.AddLogEvent($"Insert contact '{ contact.DisplayName }' to red contact batch. Json size: { contactJsonSize }KB, Notes size: { notesSize }KB, property count: { propertyCount }", true);

                    redContactBatch.Add(contact);
                }
            }
        }

        /// <summary>
        /// Counts all properties recursively from contact original json
        /// Property is assigned value, child or link, can't have value, e.g. 'collection of child' property
        /// </summary>
        /// <param name="jsonObj">json of contact's original object</param>
        /// <param name="propertyCount">property count passed by reference</param>
        private void Count(JToken jsonObj, ref int propertyCount)
        {
            // Every children treaded as property, regardless of having or not having value
            var items = jsonObj.Children();
            foreach (var item in items)
            {
                if (!item.HasValues)
                {
                    // A child without values, such as a scalar or an empty container, counts as
                    // one property. The return then ends this level's loop, so later siblings at
                    // this level are skipped.
                    propertyCount++;
                    return;
                }

                // If children JTokenType is object, count it and recursively count its properties
                if (item.Type == JTokenType.Object)
                {
                    propertyCount++;
                    // The object itself counts as one property before its own children are added.
                    Count(item, ref propertyCount);

                    continue;
                }

                // If property JTokenType is Array list, and have childrend which JTokenType is Object, 
                // recursively count each children json of array
                if (item.Type == JTokenType.Array)
                {
                    if (item.HasValues && item.First.Type == JTokenType.Object)
                    {
                        // Only arrays whose first element is an object are walked element by
                        // element. Arrays of plain values go to the property check below and are
                        // not counted.
                        var childrenList = (IEnumerable<JToken>)item;
                        foreach (var child in childrenList)
                        {
                            Count(child, ref propertyCount);
                        }
                        continue;
                    }
                }

                // If children JTokenType is link, recursively count
                if (item.Type == JTokenType.Property)
                {
                    // A property wrapper is not counted itself. Only what it holds adds to the
                    // count.
                    Count(item, ref propertyCount);
                }
            }
        }
        #endregion
    }
}

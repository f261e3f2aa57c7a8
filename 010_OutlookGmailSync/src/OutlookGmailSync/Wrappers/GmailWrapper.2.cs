/*
 * Wraps the Google Contacts data API for one account. Construction checks the credentials, showing
 * a captcha prompt when Google asks for one, and looks up the system "Contacts" group, while the
 * static GetWrapper keeps one instance per username. Each read builds a fresh ContactsRequest and
 * turns every returned entry into a GeneralContact. Writes are tagged with a batch operation type
 * and sent through DoBatchRequests, which splits them into chunks of 50 and replays a chunk one
 * request at a time when it is interrupted. The successful results then update or remove entries
 * in the inherited cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Google.Contacts;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using RalneLia;
using ContactsQuery = Google.GData.Contacts.ContactsQuery;
using OutlookGmailSync.Core;

namespace OutlookGmailSync.Wrappers
{
    public class GmailWrapper : CachedWrapper
    {
        private string Login { get; set; }
        private string Username { get; set; }
        private string Password { get; set; }
        /// <summary>
        /// Stays null when no group has SystemGroup "Contacts", and BatchAddContacts then adds no
        /// group membership.
        /// </summary>
        private string MyContactsGroupId { get; set; }
        public bool LoggedIn { get; private set; }

        /// <summary>
        /// Keyed by username only, so GetWrapper returns the stored instance even when a different
        /// password or settings object is passed.
        /// </summary>
        private static Dictionary<string, GmailWrapper> Cache = new Dictionary<string, GmailWrapper>();

        /// <summary>
        /// GetAllContacts invokes this without a null check, so it has to be assigned before that
        /// method is called.
        /// </summary>
        public Func<bool> ActionCanceled { get; set; }

        private CommunicationCore.Core.SyncSettings mSettings;

        public GmailWrapper(string username, string password, CommunicationCore.Core.SyncSettings settings)
        {
            mSettings = settings;
            // Login is the username cut off before its first '@'; a name with no '@' is kept
            // whole.
            Login = Username = username;
            Password = password;
            if (Username.IndexOf("@") >= 0)
            {
                Login = Username.Substring(0, Username.IndexOf("@"));
            }
            // CheckCredentials returns false when the captcha dialog is cancelled, which ends
            // construction here; an AuthenticationException raised inside it propagates directly.
            if (!CheckCredentials(Username, Password))
            {
                throw new AuthenticationException();
            }
            GetMyContactsGroupId();
        }

        private void GetMyContactsGroupId()
        {
            var requestSettings = new RequestSettings("RalneLia", Username, Password) {AutoPaging = true};
            var cr = new ContactsRequest(requestSettings);
            var feed = cr.GetGroups();
            foreach (Group entry in feed.Entries)
            {
                // The first group whose SystemGroup is "Contacts" wins, and any later match is
                // ignored.
                if (entry.SystemGroup == "Contacts")
                {
                    this.MyContactsGroupId = entry.Id;
                    break;
                }
            }
        }

        public override List<GeneralContact> GetDeletedContacts(DateTime? updatedDatetime = null)
        {
            var result = new List<GeneralContact>();
            var requestSettings = new RequestSettings("RalneLia", Username, Password) { AutoPaging = true };
            var cr = new ContactsRequest(requestSettings);

            // ShowDeleted makes the feed include deleted entries, and up to 10000 entries are
            // requested per page.
            var query = new ContactsQuery(ContactsQuery.CreateContactsUri("default"))
                            {
                                ShowDeleted = true,
                                NumberToRetrieve = 10000
                            };

            // Without a date the query has no lower bound on update time.
            if (updatedDatetime != null)
            {
                query.StartDate = updatedDatetime ?? DateTime.MinValue;
            }

            var feed = cr.Get<Google.Contacts.Contact>(query);

            foreach (Google.Contacts.Contact entry in feed.Entries)
            {
                // Every returned entry is kept, with no IsContact filter unlike GetAllContacts.
                result.Add(new GeneralContact(entry, cr.Service.Query));
            }
            return result;
        }

        /// <summary>
        /// Find contacts in gmail.
        /// If you want to search contact by fullName and emails in one request use both parameter.
        /// </summary>
        /// <param name="fullName">Search contacts by full name.</param>
        /// <param name="emails">Search contacts by emails.</param>
        /// <returns>List ol founded contacts</returns>
        public List<GeneralContact> FindContact(string fullName = null, List<string> emails = null)
        {
            var result = new List<GeneralContact>();
            var requestSettings = new RequestSettings("RalneLia", Username, Password) { AutoPaging = true };
            var cr = new ContactsRequest(requestSettings);

            // Each call runs one full-text query and appends its hits to the shared list, so one
            // contact can be added several times before the final Distinct.
            Action<string> find = wordsForSearch =>
            {
                var query = new ContactsQuery(ContactsQuery.CreateContactsUri("default"))
                                {
                                    Query = wordsForSearch,
                                };
                var feed = cr.Get<Google.Contacts.Contact>(query);

                foreach (Google.Contacts.Contact entry in feed.Entries)
                {
                    result.Add(new GeneralContact(entry, cr.Service.Query));
                }
            };

            // Whitespace-only names are skipped; with no name and no emails no query is sent and
            // an empty list is returned.
            if (!string.IsNullOrWhiteSpace(fullName))
            {
                find(fullName);
            }

            if (emails != null && emails.Count != 0)
            {
                foreach (string item in emails)
                {
                    find(item);
                }
            }

            // Hits from all the queries are merged with IsTheSameContactComparer, so a contact
            // found by its name and by two of its emails appears once.
            return result.Distinct(new IsTheSameContactComparer()).ToList();
        }

        public override List<GeneralContact> GetContactsByUpdatedDateTime(DateTime updatedDateTime)
        {
            var result = new List<GeneralContact>();
            var requestSettings = new RequestSettings("RalneLia", Username, Password) { AutoPaging = true };
            var cr = new ContactsRequest(requestSettings);

            // StartDate limits the feed to entries updated since that moment, with up to 10000
            // requested per page.
            var query = new ContactsQuery(ContactsQuery.CreateContactsUri("default"))
            {
                StartDate = updatedDateTime,
                NumberToRetrieve = 10000
            };

            var feed = cr.Get<Google.Contacts.Contact>(query);
            foreach (Google.Contacts.Contact entry in feed.Entries)
            {
                result.Add(new GeneralContact(entry, cr.Service.Query));
            }
            return result;
        }

        public override List<GeneralContact> GetAllContacts()
        {
            var result = new List<GeneralContact>();
            var requestSettings = new RequestSettings("RalneLia", Username, Password) {AutoPaging = true};
            var cr = new ContactsRequest(requestSettings);

            var feed = cr.GetContacts();
            LogCurrentState("Google account authorization...");
            // Cancellation is checked once before any entry is read and again after each entry,
            // and the contacts gathered so far are returned either way.
            if (ActionCanceled())
            {
                return result;
            }
            // TotalResults only feeds the progress text, e.g. "Retrieving accounts from Gmail
            // 3/120"; entries that IsContact rejects still advance the counter.
            int count = feed.TotalResults;
            int i = 1;
            foreach (Google.Contacts.Contact entry in feed.Entries)
            {
                var contact = new GeneralContact(entry, cr.Service.Query);
                if (contact.IsContact(mSettings)) result.Add(contact);
                this.LogCurrentState($"Retrieving accounts from Gmail {i}/{count}");
                if (ActionCanceled())
                {
                    return result;
                }
                i++;
            }
            return result;
        }

        private void UpdatePicture(ContactsRequest cr, Google.Contacts.Contact contactItem, GeneralContact contact)
        {
            if (contact.Picture != null)
            {
                // With no picture nothing is sent; otherwise it is encoded as JPEG into memory and
                // rewound to 0 so SetPhoto reads it from the start.
                var photoStream = new MemoryStream();
                contact.Picture.Save(photoStream, ImageFormat.Jpeg);
                photoStream.Position = 0;
                cr.SetPhoto(contactItem, photoStream);
            }
        }

		/// <summary>
		/// Returns the entries that succeeded, wrapped as GeneralContact and filtered by IsContact;
		/// failures are reported through AddErrorDetail and SendCallback and are not returned.
		/// </summary>
		private List<GeneralContact> DoBatchRequests(IEnumerable<Google.Contacts.Contact> allRequests,
			string message = null)
		{
			var result = new List<Google.Contacts.Contact>();
			var resultFailed = new List<Google.Contacts.Contact>();

			// One request object without AutoPaging serves both the batch calls and the
			// single-request fallback.
			var requestSettings = new RequestSettings("RalneLia", Username, Password);
			var cr = new ContactsRequest(requestSettings);

			var requestFeed = new List<Google.Contacts.Contact>();

			int totalContactsCount = allRequests.Count();
			int currentContactNumber = 0;

			// Sends the current chunk as one batch and sorts each response entry into success or
			// failure, reading requestFeed and currentContactNumber as they stand at the call.
			Action doBatch = () =>
			{
				Feed<Google.Contacts.Contact> batchFeed =
					cr.Batch(requestFeed, new Uri("https://www.google.com/m8/feeds/contacts/default/full/batch"),
						GDataBatchOperationType.Default);
				if (batchFeed != null)
				{
					foreach (Google.Contacts.Contact entry in batchFeed.Entries)
					{
						// When an entry reports an interrupt with zero successes, every request in
						// the chunk is replayed on its own according to its batch type.
						if (entry.BatchData.Interrupt?.Successes == 0)
						{
							// Progress numbering continues from the start of the chunk, so the
							// second chunk of 50 reports 51 through 100.
							int i = currentContactNumber;
							foreach (Google.Contacts.Contact item in requestFeed)
							{
								i++;
								if (!string.IsNullOrWhiteSpace(message))
								{
									this.LogCurrentState($"{message} {i}/{totalContactsCount}");
								}

								try
								{
									switch (item.BatchData.Type)
									{
										case GDataBatchOperationType.update:
										{
											result.Add(cr.Update(item));
											break;
										}
										case GDataBatchOperationType.delete:
										{
											cr.Delete(item);
											result.Add(item);
											break;
										}
										case GDataBatchOperationType.insert:
										{
											result.Add(cr.Insert(cr.GetContacts(), item));
											break;
										}
										case GDataBatchOperationType.query:
										{
											result.Add(cr.Retrieve(item));
											break;
										}
										// Requests with any other batch type are counted as failed
										// without being sent.
										default:
										{
											resultFailed.Add(item);
											break;
										}
									}
								}
								catch (Exception ex)
								{
									string errorFormat =
										"Batch request failed. Defect in contact \"{0}\". Reason:{1}";
									// The name in the message is FullName, or else the given and
									// family names, with a space between them only when a family
									// name exists.
									string errorMessage = string.Format(errorFormat, item.Name.FullName ??
										((item.Name.GivenName ?? "") +
										((string.IsNullOrEmpty(item.Name.FamilyName) ? "" : " ") +
										(item.Name.FamilyName ?? ""))),
										entry.BatchData.Interrupt.Reason);
									this.AddErrorDetail(errorMessage, ex.StackTrace);
									this.SendCallback(errorMessage);
									resultFailed.Add(item);
								}
							}
							continue;
						}
						// Without an interrupt, a status code of 300 or more marks that entry as
						// failed; a missing status or a lower code counts as success.
						if (entry.BatchData.Status?.Code >= 300)
						{
							string failedMessage = string.Format(
								"Batch request failed. Code:{0}. Reason:{1}",
								entry.BatchData.Status.Code, entry.BatchData.Status.Reason);
							this.AddErrorDetail(failedMessage, string.Empty);
							this.SendCallback(failedMessage);
							resultFailed.Add(entry);
							continue;
						}
						result.Add(entry);
					}
				}
			};


			// For example, 120 requests go out as two batches of 50, with progress 50/120 and
			// 100/120, and then a batch of 20 after the loop.
			foreach (Google.Contacts.Contact item in allRequests)
			{
				requestFeed.Add(item);
				int maxToRequest = 50;
				if (requestFeed.Count == maxToRequest)
				{
					doBatch();
					// Clearing after each send makes the next chunk start empty, and the counter
					// moves on to that chunk's first position.
					requestFeed.Clear();
					currentContactNumber += maxToRequest;
					if (!string.IsNullOrWhiteSpace(message))
					{
						this.LogCurrentState($"{message} {currentContactNumber}/{totalContactsCount}");
					}
				}
			}
			// Sends the remainder that did not fill a whole chunk; with no requests at all nothing
			// is sent.
			if (requestFeed.Count > 0)
			{
				doBatch();
			}

			// Unlike the read methods, results are wrapped without a query delegate, and only
			// those that IsContact accepts are kept.
			return result.Select(x => new GeneralContact(x, null)).Where(x => x.IsContact(mSettings)).ToList();
		}


		public void BatchDeleteContacts(System.Collections.Generic.IEnumerable<GeneralContact> contacts)
		{
			List<Google.Contacts.Contact> deleteRequests = new List<Google.Contacts.Contact>();
			foreach (GeneralContact item in contacts)
			{
				// Contacts that are not backed by a Google entry are skipped without notice.
				if (item.OriginalContact is Google.Contacts.Contact contact)
				{
					contact.BatchData = new GDataBatchEntryData("delete", GDataBatchOperationType.delete);
					deleteRequests.Add(contact);
				}
			}

			var results = DoBatchRequests(deleteRequests, "Gmail delete contacts");
			foreach (var result in results)
			{
				// Only contacts that the batch reports as done and that pass IsContact are removed
				// from the cache.
				this.DeleteContactFromCache(result);
			}
		}

		public void BatchUpdateContacts(System.Collections.Generic.IEnumerable<GeneralContact> contacts)
		{
			List<Google.Contacts.Contact> updateRequests = new List<Google.Contacts.Contact>();
			foreach (GeneralContact item in contacts)
			{
				if (item.OriginalContact is Google.Contacts.Contact contact)
				{
					// The GeneralContact's fields are first written onto its original Google
					// entry, so the batch sends the edited entry with its existing id.
					item.UpdateContact(contact);
					contact.BatchData = new GDataBatchEntryData("update", GDataBatchOperationType.update);
					updateRequests.Add(contact);
				}
			}

			var results = DoBatchRequests(updateRequests, "Gmail update contacts");
			foreach (var result in results)
			{
				this.AddUpdateContactInCache(result);
			}
		}

        public List<GeneralContact> BatchRetrieveContacts(IEnumerable<string> contactsIds)
        {
            var requester = new List<Google.Contacts.Contact>();
            foreach (var item in contactsIds)
            {
                var contact = new Google.Contacts.Contact();
                // The id is switched from the base projection to the full projection before
                // retrieval, as GetContactById also does.
                contact.Id = item.Replace("/base/", "/full/");
                contact.BatchData = new GDataBatchEntryData("retrieve", GDataBatchOperationType.query);
                requester.Add(contact);
            }
            return this.DoBatchRequests(requester, "Gmail retrieve contacts");
        }

        public List<GeneralContact> BatchAddContacts(System.Collections.Generic.IEnumerable<GeneralContact> contacts)
        {
            var addRequests = new List<Google.Contacts.Contact>();
            foreach (var item in contacts)
            {
                var contact = new Google.Contacts.Contact();
                // Each new entry takes its fields from the GeneralContact and, when the Contacts
                // group was found, also gets membership in that group.
                item.UpdateContact(contact);

                if (!string.IsNullOrWhiteSpace(MyContactsGroupId))
                {
                    contact.GroupMembership.Add(new GroupMembership() {HRef = MyContactsGroupId});
                }
                contact.BatchData = new GDataBatchEntryData("create", GDataBatchOperationType.insert);
                addRequests.Add(contact);
            }
            var addResults = this.DoBatchRequests(addRequests, "Gmail add contacts");
            foreach (GeneralContact addResult in addResults)
            {
                this.AddUpdateContactInCache(addResult);
            }
            return addResults;
        }

        /// <summary>
        /// Loops only while a captcha has been answered. The first pass clears any captcha data, a
        /// captcha demand shows CaptchaForm with its image and keeps the token, and OK retries with
        /// the token and answer. Cancel ends the loop with false, and success gives true.
        /// </summary>
        public static bool CheckCredentials(string username, string password)
        {
            bool result = false;
            bool repeat = false;
            string captchaToken = null;
            string captchaText = null;
            do
            {
                try
                {
                    // A new service is built on each pass, so a retry carries over only the saved
                    // captcha token and answer.
                    var service = new ContactsService("google-ContactsClient");
                    var factory = (GDataRequestFactory) service.RequestFactory;
                    factory.KeepAlive = true;
                    service.setUserCredentials(username, password);
                    if (repeat)
                    {
                        repeat = false;
                        service.Credentials.CaptchaToken = captchaToken;
                        service.Credentials.CaptchaAnswer = captchaText;
                    }
                    else
                    {
                        service.Credentials.CaptchaToken = null;
                        service.Credentials.CaptchaAnswer = null;
                    }
                    // Requesting the ClientLogin token is the actual sign-in, and it throws when a
                    // captcha is demanded or authentication fails.
                    service.QueryClientLoginToken();
                    result = true;
                }
                catch (CaptchaRequiredException ex1)
                {
                    var captchaDialog = new CaptchaForm();
                    captchaDialog.LoadImage(ex1.Url);
                    captchaToken = ex1.Token;
                    if (captchaDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        repeat = true;
                        captchaText = captchaDialog.Answer;
                    }
                    else
                    {
                        repeat = false;
                        result = false;
                    }
                }
                catch (AuthenticationException ex)
                {
                    result = false;
                    throw ex;
                }
            } while (repeat);

            return result;
        }

        /// <summary>
        /// Returns instance of GmailWrapper from cache dictionary
        /// </summary>
        /// <param name="username"> gmail account login </param>
        /// <param name="password"> gmail secret password </param>
        /// <param name="settings"> Sync Settings </param>
        /// <returns></returns>
        public static GmailWrapper GetWrapper(string username, string password, CommunicationCore.Core.SyncSettings settings)
        {
            // The first call for a username builds the wrapper, which signs in and may throw;
            // nothing is cached in that case, so a later call tries again.
            if (!Cache.ContainsKey(username))
            {
                Cache.Add(username, new GmailWrapper(username, password, settings));
            }
            return Cache[username];
        }

        #region CRUD Methods

        public Google.Contacts.Contact GetContactById(string contactUrl)
        {
            var requestSettings = new RequestSettings("RalneLia", Username, Password);
            var cr = new ContactsRequest(requestSettings);

            string contactUrlForUpdate = contactUrl.Replace("/base/", "/full/");
            return cr.Retrieve<Google.Contacts.Contact>(new Uri(contactUrlForUpdate));
        }

        /// <summary>
        /// Unlike the batch methods, these single calls leave the cache unchanged.
        /// </summary>
        public void DeleteContact(Google.Contacts.Contact contact)
        {
            var requestSettings = new RequestSettings("RalneLia", Username, Password);
            var cr = new ContactsRequest(requestSettings);
            cr.Delete(contact);
        }

        public Google.Contacts.Contact UpdateContact(Google.Contacts.Contact contact)
        {
            var requestSettings = new RequestSettings("RalneLia", Username, Password);
            var cr = new ContactsRequest(requestSettings);
            return cr.Update(contact);
        }

        #endregion
    }
}

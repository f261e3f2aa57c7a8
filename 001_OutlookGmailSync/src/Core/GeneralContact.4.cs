/*
 * Moves a contact's phone numbers between the shared PhoneNumbersByType and
 * PhoneNumbersRelTypeSkipped collections and four source shapes: Google Contacts entries, People
 * API persons, Outlook or Redemption contact items (or the held MAPI contact), and raw property
 * rows. ReflectPhone fills the collections from a source, and for Google sources it assigns a type
 * to numbers it could not first place. UpdatePhone writes the collections back to a target. For
 * Google targets it rebuilds the whole phone list, and for Outlook targets it sets or clears each
 * known phone property by name.
 */
using Google.Contacts;
using Google.GData.Contacts;
using Google.GData.Extensions;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Google.Apis.PeopleService.v1.Data;
using Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

using GoogleContact = Google.GData.Extensions;
using GooglePeople = Google.Apis.PeopleService.v1.Data;

using static Shared.ExtMAPI.ExtMAPIWrapper;

using static Shared.Constants;
using Shared.Core;
using OutlookGmailSync.Interfaces;

namespace OutlookGmailSync.Core
{
	public partial class GeneralContact : SyncObject, IGeneralItem
	{
		/// <summary>
		/// Reads phones from cont into the three collections. nRow is used only when cont is a
		/// property-row array.
		/// </summary>
		private void ReflectPhone<T>(T cont, int nRow = 0)
		{
			// Clearing first means a repeated reflect replaces the earlier numbers instead of
			// adding to them.
			PhoneNumbersByType.Clear();
			PhoneAllUniqueNumbers.Clear();
			PhoneNumbersRelTypeSkipped.Clear();
			if (cont is Contact c)
			{
				foreach (GoogleContact.PhoneNumber x in c.Phonenumbers)
				{
					PhoneType type = GeneralPhone.GetEnumValueByRelation<PhoneType>(x.Rel);
					// A number whose rel maps to no PhoneType is passed with skippedRelType set,
					// so it is not given a typed slot at this point.
					AddPhoneNumber(type, x.Value, uri: x.Uri, label: x.Label, skippedRelType: (type == PhoneType.Undefined));
				}
				// Second pass: a skipped number typed Undefined or Other whose label
				// GetEnumValueByLable does recognize takes that type, if the slot is free. For
				// example, an unknown rel with a label that maps to Mobile becomes Mobile when no
				// Mobile exists. KeepOriginalLable makes UpdatePhone write the label back rather
				// than a rel.
				foreach (GeneralPhone incorrectRelation in PhoneNumbersRelTypeSkipped.Where(n => (n.Type == PhoneType.Undefined || n.Type == PhoneType.Other) && GeneralPhone.GetEnumValueByLable<PhoneType>(n.Label) != PhoneType.Undefined))
				{
					PhoneType type = GeneralPhone.GetEnumValueByLable<PhoneType>(incorrectRelation.Label);
					if (!PhoneNumbersByType.ContainsKey(type))
					{
						incorrectRelation.Type = type;
						incorrectRelation.ReRelated = true;
						incorrectRelation.KeepOriginalLable = true;
						incorrectRelation.KeepOriginalRel = false;
						PhoneNumbersByType.Add(type, incorrectRelation);
					}
				}
				// Third pass: skipped Business and Home numbers not placed above fill the
				// Business2 and Home2 slots. KeepOriginalRel makes UpdatePhone write back the
				// original rel for them, so Google still sees them as work or home.
				foreach (GeneralPhone emptyRelation in PhoneNumbersRelTypeSkipped.Where(n => !n.ReRelated && (n.Type == PhoneType.Business || n.Type == PhoneType.Home)))
				{
					// Stops early once both secondary slots are taken, since no remaining number
					// can be placed.
					if (PhoneNumbersByType.ContainsKey(PhoneType.Business2) && PhoneNumbersByType.ContainsKey(PhoneType.Home2))
					{
						break;
					}
					PhoneType type = PhoneType.Undefined;
					if (emptyRelation.Type == PhoneType.Business && !PhoneNumbersByType.ContainsKey(PhoneType.Business2))
					{
						type = PhoneType.Business2;
					}
					else if (emptyRelation.Type == PhoneType.Home && !PhoneNumbersByType.ContainsKey(PhoneType.Home2))
					{
						type = PhoneType.Home2;
					}
					if (type != PhoneType.Undefined)
					{
						emptyRelation.Type = type;
						emptyRelation.ReRelated = true;
						emptyRelation.KeepOriginalLable = false;
						emptyRelation.KeepOriginalRel = true;
						PhoneNumbersByType.Add(type, emptyRelation);
					}
				}
			}
			else if (cont is Person p)
			{
				// A person with no phone numbers has a null list, which is treated as empty.
				foreach (GooglePeople.PhoneNumber x in p.PhoneNumbers ?? new List<GooglePeople.PhoneNumber>())
				{
					PhoneType type = GetEnumValueByType<PhoneType>(x.Type);
					{
						// The People type string takes the role of the rel, and FormattedType
						// takes the role of the label, so the same two passes below apply.
						AddPhoneNumber(type, x.Value, uri: string.Empty, skippedRelType: (type == PhoneType.Undefined), label: x.FormattedType);
					}
				}
				foreach (GeneralPhone incorrectRelation in PhoneNumbersRelTypeSkipped.Where(n => (n.Type == PhoneType.Undefined || n.Type == PhoneType.Other) && GeneralPhone.GetEnumValueByLable<PhoneType>(n.Label) != PhoneType.Undefined))
				{
					PhoneType type = GeneralPhone.GetEnumValueByLable<PhoneType>(incorrectRelation.Label);
					if (!PhoneNumbersByType.ContainsKey(type))
					{
						incorrectRelation.Type = type;
						incorrectRelation.ReRelated = true;
						incorrectRelation.KeepOriginalLable = true;
						incorrectRelation.KeepOriginalRel = false;
						PhoneNumbersByType.Add(type, incorrectRelation);
					}
				}
				foreach (GeneralPhone emptyRelation in PhoneNumbersRelTypeSkipped.Where(n => !n.ReRelated && (n.Type == PhoneType.Business || n.Type == PhoneType.Home)))
				{
					if (PhoneNumbersByType.ContainsKey(PhoneType.Business2) && PhoneNumbersByType.ContainsKey(PhoneType.Home2))
					{
						break;
					}
					PhoneType type = PhoneType.Undefined;
					if (emptyRelation.Type == PhoneType.Business && !PhoneNumbersByType.ContainsKey(PhoneType.Business2))
					{
						type = PhoneType.Business2;
					}
					else if (emptyRelation.Type == PhoneType.Home && !PhoneNumbersByType.ContainsKey(PhoneType.Home2))
					{
						type = PhoneType.Home2;
					}
					if (type != PhoneType.Undefined)
					{
						emptyRelation.Type = type;
						emptyRelation.ReRelated = true;
						emptyRelation.KeepOriginalLable = false;
						emptyRelation.KeepOriginalRel = true;
						PhoneNumbersByType.Add(type, emptyRelation);
					}
				}
			}
			else if (cont is ContactItem || cont is RDOContactItem || mMapiContact != null)
			{
				dtWatchPhones?.Start();
				// When mMapiContact is set, the typed item is passed as null and GetFromOutlook
				// reads from mMapiContact instead.
				var mapiContact = mMapiContact == null
					? cont is RDOContactItem
						? (cont as RDOContactItem)
						: cont is ContactItem
							? (cont as ContactItem)
							: (dynamic)null
					: null;
				foreach (KeyValuePair<PhoneType, string> prop in (Dictionary<PhoneType, string>)GeneralPhone.GetFromOutlook(mapiContact, mMapiContact))
				{
					AddPhoneNumber(prop.Key, prop.Value);
				}
				dtWatchPhones?.Stop();
			}
			else if (cont is Array arr)
			{
				// Each PhoneType is read from its own fixed index of row nRow, and all of them go
				// through AddPhoneNumber like the other sources.
				AddPhoneNumber(PhoneType.Mobile, GetPropertyAsString(arr, nRow, 30));
				AddPhoneNumber(PhoneType.Primary, GetPropertyAsString(arr, nRow, 43));
				AddPhoneNumber(PhoneType.Business, GetPropertyAsString(arr, nRow, 31));
				AddPhoneNumber(PhoneType.Home, GetPropertyAsString(arr, nRow, 33));
				AddPhoneNumber(PhoneType.Other, GetPropertyAsString(arr, nRow, 36));
				AddPhoneNumber(PhoneType.Business2, GetPropertyAsString(arr, nRow, 48));
				AddPhoneNumber(PhoneType.Home2, GetPropertyAsString(arr, nRow, 47));
				AddPhoneNumber(PhoneType.CompanyMain, GetPropertyAsString(arr, nRow, 40));
				AddPhoneNumber(PhoneType.Assistant, GetPropertyAsString(arr, nRow, 37));
				AddPhoneNumber(PhoneType.Callback, GetPropertyAsString(arr, nRow, 38));
				AddPhoneNumber(PhoneType.Car, GetPropertyAsString(arr, nRow, 39));
				AddPhoneNumber(PhoneType.Radio, GetPropertyAsString(arr, nRow, 44));
				AddPhoneNumber(PhoneType.Pager, GetPropertyAsString(arr, nRow, 35));
				AddPhoneNumber(PhoneType.TTY_TDD, GetPropertyAsString(arr, nRow, 46));
				AddPhoneNumber(PhoneType.WorkFax, GetPropertyAsString(arr, nRow, 32));
				AddPhoneNumber(PhoneType.HomeFax, GetPropertyAsString(arr, nRow, 34));
				AddPhoneNumber(PhoneType.ISDN, GetPropertyAsString(arr, nRow, 41));
				AddPhoneNumber(PhoneType.OtherFax, GetPropertyAsString(arr, nRow, 42));
				AddPhoneNumber(PhoneType.Telex, GetPropertyAsString(arr, nRow, 45));
			}
		}

		/// <summary>
		/// Writes the collections back into cont. For the Google Contacts and Outlook branches, an
		/// existing contact with no modified phone is not touched.
		/// </summary>
		private void UpdatePhone<T>(T cont)
		{
			if (cont is Contact c)
			{
				// Nothing is written unless the contact is new or at least one phone is modified.
				// Otherwise the existing Google numbers stay as they are.
				if (Type == ContactType.New || PhoneNumbersByType.Values.FirstOrDefault(n => n.IsModified) != null)
				{
					// The list is rebuilt from scratch, so every number that should remain must be
					// added again below, including the skipped ones.
					c.Phonenumbers.Clear();
					foreach (GeneralPhone phone in PhoneNumbersByType.Values.Where(n => !n.IsDeleted))
					{
						string newRel = GeneralPhone.GetRelationByEnumValue(phone.Type);
						string originalRel = GeneralPhone.GetRelationByEnumValue(phone.OriginalRel);
						// An unmodified number keeps its original value, and its original Uri on
						// the lines below.
						string value = phone.IsModified ? phone.Value : phone.OriginalValue;
						if (phone.Type == PhoneType.Undefined)
						{
							ExceptionAgregator.RaiseDebugException("Exception");
						}
						GoogleContact.PhoneNumber currPhone = new() { Value = value };
						if (!phone.IsModified && !string.IsNullOrWhiteSpace(phone.OriginalUri))
						{
							currPhone.Uri = phone.OriginalUri;
						}
						// The first branch that matches decides between label and rel. A
						// re-related-by-label phone keeps its label, and a Business2 or Home2
						// filled from a skipped number keeps its original rel. A phone with no rel
						// gets its own label if that label maps back to its type, and otherwise
						// gets the English label for the type. After that, any rel is used, then
						// any label. If none of these applies, the number is dropped.
						bool add = true;
						if (phone.KeepOriginalLable && !string.IsNullOrEmpty(phone.Label))
						{
							currPhone.Label = phone.Label;
						}
						else if (phone.KeepOriginalRel && !string.IsNullOrEmpty(originalRel))
						{
							currPhone.Rel = originalRel;
						}
						else if (string.IsNullOrEmpty(newRel) && GeneralPhone.GetEnumValueByLable<PhoneType>(phone.Label) == phone.Type)
						{
							currPhone.Label = phone.Label;
						}
						else if (string.IsNullOrEmpty(newRel) && GeneralPhone.GetEnumValueByLable<PhoneType>(phone.Label) != phone.Type && phone.Type != PhoneType.Undefined)
						{
							currPhone.Label = GeneralPhone.GetLableByEnumValue(phone.Type).LableEn;
						}
						else if (!string.IsNullOrEmpty(newRel))
						{
							currPhone.Rel = newRel;
						}
						else if (!string.IsNullOrEmpty(phone.Label))
						{
							currPhone.Label = phone.Label;
						}
						else
						{
							add = false;
							ExceptionAgregator.RaiseDebugException("Exception");
						}
						if (add)
						{
							c.Phonenumbers.Add(currPhone);
						}
					}
					// Skipped numbers that were never placed go back out with their original
					// value, and their original rel when there is one, or else their label, so
					// they are not lost.
					foreach (GeneralPhone phone in PhoneNumbersRelTypeSkipped.Where(n => !n.ReRelated))
					{
						GoogleContact.PhoneNumber currPhone = new() { Value = phone.OriginalValue };
						if (!string.IsNullOrEmpty(phone.OriginalUri))
						{
							currPhone.Uri = phone.OriginalUri;
						}
						string originalRel = GeneralPhone.GetRelationByEnumValue(phone.OriginalRel);
						if (!string.IsNullOrEmpty(originalRel))
						{
							currPhone.Rel = originalRel;
						}
						else if (!string.IsNullOrEmpty(phone.Label))
						{
							currPhone.Label = phone.Label;
						}
						c.Phonenumbers.Add(currPhone);
					}
				}
			}
			else if (cont is Person p)
			{
				p.PhoneNumbers?.Clear();
				p.PhoneNumbers = new List<GooglePeople.PhoneNumber>();
				// Each non-deleted typed phone maps to a People API type string.
				foreach (KeyValuePair<PhoneType, GeneralPhone> phone in PhoneNumbersByType.Where(n => !n.Value.IsDeleted))
				{
					switch (phone.Key)
					{
						case PhoneType.Mobile: p.PhoneNumbers.Add(new GooglePeople.PhoneNumber() { Type = "mobile", Value = phone.Value.Value }); break;
						case PhoneType.Primary: p.PhoneNumbers.Add(new GooglePeople.PhoneNumber() { Type = "main", Value = phone.Value.Value }); break;
						case PhoneType.Business: p.PhoneNumbers.Add(new GooglePeople.PhoneNumber() { Type = "work", Value = phone.Value.Value }); break;
						case PhoneType.Home: p.PhoneNumbers.Add(new GooglePeople.PhoneNumber() { Type = "home", Value = phone.Value.Value }); break;
						case PhoneType.Other: p.PhoneNumbers.Add(new GooglePeople.PhoneNumber() { Type = "other", Value = phone.Value.Value }); break;
						case PhoneType.Pager: p.PhoneNumbers.Add(new GooglePeople.PhoneNumber() { Type = "pager", Value = phone.Value.Value }); break;
						case PhoneType.WorkFax: p.PhoneNumbers.Add(new GooglePeople.PhoneNumber() { Type = "workFax", Value = phone.Value.Value }); break;
						case PhoneType.HomeFax: p.PhoneNumbers.Add(new GooglePeople.PhoneNumber() { Type = "homeFax", Value = phone.Value.Value }); break;
						case PhoneType.OtherFax: p.PhoneNumbers.Add(new GooglePeople.PhoneNumber() { Type = "otherFax", Value = phone.Value.Value }); break;
						// Types with no explicit case are sent under the enum name, for example
						// PhoneType.Car as "Car".
						default: p.PhoneNumbers.Add(new GooglePeople.PhoneNumber() { Type = phone.Key.ToString(), Value = phone.Value.Value }); break;
					}
				}
				foreach (GeneralPhone phone in PhoneNumbersRelTypeSkipped.Where(n => !n.ReRelated))
				{
					// Unplaced skipped numbers use the lower-cased enum name, for example Home as
					// "home", and their current value.
					p.PhoneNumbers.Add(new GooglePeople.PhoneNumber() { Type = phone.Type.ToString().ToLower(), Value = phone.Value });
				}
			}
			else if (cont is ContactItem || cont is RDOContactItem)
			{
				// For contacts whose Type is neither New nor Outlook, all phone properties are
				// written. For New or Outlook contacts, they are written only when some phone is
				// modified.
				if (((Type != ContactType.New && Type != ContactType.Outlook) || PhoneNumbersByType.Values.FirstOrDefault(n => n.IsModified) != null))
				{
					// For an RDOContactItem this stays null, and changes are only queued in
					// RDOPropsToUpdate.
					ContactItem? oContactItem = cont is ContactItem
						? (cont as ContactItem) 
						: null;
					List<string> names = GeneralPhone.GetAllOutlookProperties(typeof(PhoneType));
					if (Type != ContactType.New && Type != ContactType.Outlook)
					{
						GeneralPhone.Merge(PhoneNumbersByType, PhoneNumbersRelTypeSkipped, PhoneNumbersByType);
					}
					// Goes through every Outlook phone property name. Names that map to no
					// PhoneType are skipped.
					names.ForEachWithIdx((name, idx) =>
					{
						PhoneType type = GeneralPhone.GetEnumValueByProperty<PhoneType>(name);
						if (type == PhoneType.Undefined) { return; }
						if (PhoneNumbersByType.ContainsKey(type) && !PhoneNumbersByType[type].IsDeleted)
						{
							// For New or Outlook contacts, only modified numbers are written.
							// Unmodified numbers already match the item.
							if ((Type != ContactType.New && Type != ContactType.Outlook) || PhoneNumbersByType[type].IsModified)
							{
								if (oContactItem is not null)
								{
									oContactItem.SetValueByName<_ContactItem>(name, PhoneNumbersByType[type].Value);
								}
								RDOPropsToUpdate.Add(name, PhoneNumbersByType[type].Value);
							}
						}
						else
						{
							// A type that is missing or marked deleted has its property set to
							// null, which clears the number on the Outlook item.
							if (oContactItem is not null)
							{
								oContactItem.SetValueByName<_ContactItem>(name, null);
							}
							RDOPropsToUpdate.Add(name, null);
						}
					});
				}
			}
		}
	}
}

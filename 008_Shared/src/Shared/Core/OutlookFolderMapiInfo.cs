/*
 * Reads four MAPI properties of an Outlook folder in one batch and exposes them as read-only flags
 * and a count. The constructor loads them once, and they are never refreshed. Any failure leaves
 * the defaults: false flags and a count of -1.
 */
using Microsoft.Office.Interop.Outlook;
using Shared.Managers;
using System;

namespace Shared.Core
{
    public class OutlookFolderMapiInfo
    {
        public bool IsHidden => this.mIsHidden;
        public bool IsPublic => this.mIsPublic;
        public int ContentCount => this.mContentCount;
        public bool IsSystem => this.mIsSystem;

        const uint MAPI_E_NOT_FOUND = 0x8004010F;
        private bool mIsHidden;
        private bool mIsPublic;
        /// <summary>
        /// A value of -1 means the count could not be read.
        /// </summary>
        private int mContentCount = -1;
        private bool mIsSystem;

        private string[] mPropertiesSchemaNames = new string[]
            {
                "http://schemas.microsoft.com/mapi/proptag/0x10F4000B",
                "http://schemas.microsoft.com/mapi/proptag/0x34140102",
                "http://schemas.microsoft.com/mapi/proptag/0x36020003",
                "http://schemas.microsoft.com/mapi/proptag/0x10F5000B"
            };
        public OutlookFolderMapiInfo(Folder folder)
        {
            LoadProperties(folder);
        }

        private void LoadProperties(Folder folder)
        {
            // Major versions below 12 skip the read entirely, so all defaults stay.
            if (OutlookFolders.OutlookMajorVersion < 12)
            {
                return;
            }

            PropertyAccessor propertyAccessor = null;
            try
            {
                propertyAccessor = folder.PropertyAccessor;
                if (propertyAccessor != null)
                {
                    // Results come back in the same order as mPropertiesSchemaNames, so each index
                    // matches one setter below. Reordering the array requires matching changes
                    // here.
                    dynamic property = propertyAccessor.GetProperties(mPropertiesSchemaNames);

                    SetIsHidden(property[0]);
                    SetIsPublic(property[1]);
                    SetContentCount(property[2]);
                    SetIsSystem(property[3]);
                }
            }
            catch
            {
            }
            finally
            {
                // Runs even after a swallowed exception. The accessor is still null if the read of
                // folder.PropertyAccessor itself threw.
                InteropMarshal.ReleaseComObject(ref propertyAccessor);
            }
        }

        private void SetIsHidden(dynamic value)
        {
            // A slot that does not hold a bool, such as an error code, counts as false.
            mIsHidden = (value is bool) && (value == true);
        }

        private void SetIsPublic(dynamic value)
        {
            if (value is byte[])
            {
                // Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} becomes "0AFF".
                var str = string.Concat(Array.ConvertAll(value as byte[], x => x.ToString("X2")));
                mIsPublic =  str == "78B2FA70AFF711CD9BC800AA002FC45A";
            }
            
        }

        private void SetContentCount(dynamic value)
        {
            // A property that could not be read holds the not-found code instead of a value, and
            // the count then stays -1.
            if ((uint)value != MAPI_E_NOT_FOUND)
            {
                mContentCount = value;
            }
        }

        private void SetIsSystem(dynamic value)
        {
            mIsSystem = (value is bool) && (value == true);
        }
    }
}

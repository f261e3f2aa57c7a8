namespace Microsoft.Office.Interop.Outlook {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Runtime.CompilerServices;
    
    
    // Definition of vtable-only interop interface
    /// <summary>
    /// The Microsoft Outlook Folder object is a shared interface between all folders in Outlook. 
    /// </summary>
    [ComImport()]
    [Guid("00063006-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    public interface MAPIFolder {
        
        /// <summary>
        /// The Folder.Application property returns an Application object  
        /// that represents the Microsoft Outlook application.
        /// </summary>
        [DispId(61440)]
        Application Application {
            // Each accessor repeats its property's DispId. InternalCall with ComImport leaves the
            // body empty, and the runtime forwards the call to the underlying COM object.
            [DispId(61440)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Object.Session property reports the Session property of the underlying MAPI folder. 
        /// </summary>
        [DispId(61451)]
        NameSpace Session {
            [DispId(61451)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Returns the parent object. 
        /// </summary>
        [DispId(61441)]
        object Parent {
            // Because it is marshalled as IDispatch, the parent arrives as a plain object that
            // callers must cast to the interface they expect.
            [DispId(61441)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The Folder.DefaultItemType property returns or sets the default type of Outlook 
        /// item (Item) in the folder. 
        /// </summary>
        [DispId(12550)]
        OlItemType DefaultItemType {
            // With no MarshalAs, the enum crosses as its underlying int, so OlItemType values must
            // match the numbers Outlook uses. No setter is declared, so this interface cannot
            // assign it.
            [DispId(12550)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The Folder.DefaultMessageClass property indicates the message class of new items 
        /// in the folder. 
        /// </summary>
        [DispId(12551)]
        string DefaultMessageClass {
            // BStr marshalling turns the returned COM string into a managed string and frees the
            // native copy, so callers never handle the BSTR.
            [DispId(12551)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The Folder.EntryID property returns the entry identifier for the Folder. 
        /// </summary>
        [DispId(61470)]
        string EntryID {
            [DispId(61470)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The Folder.Folders property returns a collection of ObjectModuleBase.Folders containing all the 
        /// ObjectModuleBase.Folder objects of the specified folder. 
        /// </summary>
        [DispId(8451)]
        Folders Folders {
            [DispId(8451)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Returns a Microsoft Outlook Items collection for the folder. 
        /// </summary>
        [DispId(12544)]
        Items Items {
            [DispId(12544)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Returns or sets the name of the object as displayed on the user interface. 
        /// </summary>
        [DispId(12289)]
        string Name {
            [DispId(12289)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            // The new name goes in as an in-only BSTR. The COM side gets a copy and nothing is
            // marshalled back.
            [DispId(12289)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// The Folder.StoreID property returns the default entry identifier for the Store in which
        /// the Folder resides. 
        /// </summary>
        [DispId(12552)]
        string StoreID {
            [DispId(12552)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Returns a String representing the Folder object’s path. 
        /// </summary>
        [DispId(64120)]
        string FolderPath {
            [DispId(64120)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Indicates whether a Folder object represents a shared Windows SharePoint Services folder 
        /// (known as a team site) replicated to Microsoft Outlook. If True, the folder is a 
        /// SharePoint team site folder; if False, it isn't. 
        /// </summary>
        [DispId(64182)]
        bool IsSharePointFolder {
            // With no MarshalAs, a bool on a COM interface marshals as VARIANT_BOOL, not as a
            // 4-byte Win32 BOOL.
            [DispId(64182)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Returns a Store object that represents the message store that contains the folder. 
        /// </summary>
        [DispId(64217)]
        Store Store {
            // Each call returns a runtime-callable wrapper. Its COM reference lives until it is
            // released or collected, so repeated reads can keep the store referenced.
            [DispId(64217)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The ObjectModuleBase.Folder.PropertyAccessor property returns the ObjectModuleBase.PropertyAccessor 
        /// object for the folder. 
        /// </summary>
        [DispId(64253)]
        PropertyAccessor PropertyAccessor {
            // This is also marshalled as an interface wrapper. Read it once and reuse it, rather
            // than fetching it inside loops.
            [DispId(64253)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
    
    /// <summary>
    /// Specifies the type of an Outlook Item.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
    public enum OlItemType {
        
        /// <summary>
        /// A MailItem.
        /// </summary>
        olMailItem = 0,
        
        /// <summary>
        /// An AppointmentItem.
        /// </summary>
        olAppointmentItem = 1,
        
        /// <summary>
        /// A ContactItem.
        /// </summary>
        olContactItem = 2,
        
        /// <summary>
        /// A TaskItem.
        /// </summary>
        olTaskItem = 3,
        
        /// <summary>
        /// A JournalItem.
        /// </summary>
        olJournalItem = 4,
        
        /// <summary>
        /// A NoteItem.
        /// </summary>
        olNoteItem = 5,
        
        /// <summary>
        /// Microsoft Outlook 97 Post. with custom form or message class created from Outlook 97 Post.
        /// </summary>
        olPostItem = 6,
        
        /// <summary>
        /// A DistListItem.
        /// </summary>
        olDistributionListItem = 7,
        
        /// <summary>
        /// An SMS Item.
        /// </summary>
        olMobileItemSMS = 11,
        
        /// <summary>
        /// An MMS Item.
        /// </summary>
        olMobileItemMMS = 12,
    }
}

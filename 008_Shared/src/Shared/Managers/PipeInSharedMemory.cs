/*
 * Detects whether a named-pipe service host is published on this machine by probing kernel file
 * mappings whose names derive from net.pipe URIs. DeriveSharedMemoryName builds the mapping name
 * for a path and namespace. DoesAServerExistAlready tries it without a prefix, then under Local\
 * and Global\. IsNetNamePipeSharedMemoryMetaDataPublished only tests that the mapping opens, while
 * GetNetNamePipeSharedMemoryMetaDataName maps a view and reads an initialised flag and a Guid from
 * its start. IsHostStartedAndMapped and CatchWildcardHosts run these over fixed lists of candidate
 * host paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Management;
using Microsoft.Win32.SafeHandles;
using System.Security.Cryptography;

namespace Shared.Managers
{
    public static class PipeInSharedMemory
    {
        /// <summary>
        /// FILE_MAP_READ access right; the mappings are only ever opened for reading.
        /// </summary>
        private const uint FileMapRead = 4;

        /// <summary>
        /// Owns a mapping handle so that disposal calls CloseHandle; a NULL return from
        /// OpenFileMapping shows up as IsInvalid.
        /// </summary>
        private class SafeFileMappingHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            public SafeFileMappingHandle()
                : base(true)
            {
            }
            public SafeFileMappingHandle(IntPtr handle)
                : base(true)
            {
                base.SetHandle(handle);
            }
            protected override bool ReleaseHandle()
            {
                return PipeInSharedMemory.CloseHandle(base.handle);
            }
        }
        /// <summary>
        /// Filled by CatchWildcardHosts with the namespace-prefixed host address, the metadata Guid
        /// string, the initialised flag and an empty process list.
        /// </summary>
        public struct PipeDetails
        {
            public string sEndpointAddress;
            public string sHostAddress;
            public string sMetaHostName;
            public bool fIsInitialised;
            public List<PipeProcessDetails> lProcess;
        }
        public struct PipeProcessDetails
        {
            public int nProcessId;
            public string sProcessName;
        }
        /// <summary>
        /// Layout read from offset 0 of a mapping: the bool marshals as a 4-byte Win32 BOOL and the
        /// Guid adds 16 bytes, so Marshal.SizeOf gives 20 bytes to map.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct PipeEndpointMetaData
        {
            public bool IsInitialised;
            public Guid PipeGuid;
        }

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", EntryPoint = "OpenFileMapping", SetLastError = true)]
        private static extern PipeInSharedMemory.SafeFileMappingHandle OpenFileMapping(uint dwDesiredAccess, bool inheritHandle, string name);

        [DllImport("Kernel32", EntryPoint = "MapViewOfFile", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr MapViewOfFile(IntPtr hFileMapping, int dwDesiredAccess, int dwFileOffsetHigh, int dwFileOffsetLow, int dwNumberOfBytesToMap);

        public static bool IsHostStartedAndMapped(out string sFoundHostUri, out string sMetaDataName, out bool fMetaDataIsInitialised, out string sWildcardHost)
        {
            sFoundHostUri = string.Empty;
            sMetaDataName = string.Empty;
            fMetaDataIsInitialised = false;
            sWildcardHost = string.Empty;
            bool fReturn = false;
            // We want to see if some server is (still) running.
            List<string> paths = new List<string>();
            paths.Add("+/" + SynchronizationProcessesManager.SegmentUri + "/" + SynchronizationProcessesManager.ServiceName + "/");
            paths.Add("+/" + SynchronizationProcessesManager.SegmentUri + "/");
            paths.Add("LOCALHOST/" + SynchronizationProcessesManager.SegmentUri + "/" + SynchronizationProcessesManager.ServiceName + "/");
            paths.Add("LOCALHOST/" + SynchronizationProcessesManager.SegmentUri + "/");
            paths.Add("127.0.0.1/" + SynchronizationProcessesManager.SegmentUri + "/" + SynchronizationProcessesManager.ServiceName + "/");
            paths.Add("127.0.0.1/" + SynchronizationProcessesManager.SegmentUri + "/");
            paths.Add(SynchronizationProcessesManager.GetFQDN() + "/" + SynchronizationProcessesManager.SegmentUri + "/" + SynchronizationProcessesManager.ServiceName + "/");
            paths.Add(SynchronizationProcessesManager.GetFQDN() + "/" + SynchronizationProcessesManager.SegmentUri + "/");
            paths.Add("*/" + SynchronizationProcessesManager.SegmentUri + "/" + SynchronizationProcessesManager.ServiceName + "/");
            paths.Add("*/" + SynchronizationProcessesManager.SegmentUri + "/");
            string sNameSpace = string.Empty;
            string sMemMapName = string.Empty;
            string sSystemUri = string.Empty;
            foreach (string path in paths)
            {
                sMemMapName = string.Empty;
                sNameSpace = string.Empty;
                if (DoesAServerExistAlready(path, out sMemMapName, out sNameSpace))
                {
                    sFoundHostUri = sSystemUri = sNameSpace + Uri.UriSchemeNetPipe + "://" + path;
                    fMetaDataIsInitialised = GetNetNamePipeSharedMemoryMetaDataName(sMemMapName, out sMetaDataName);
                    fReturn = true;
                    break;
                }
            }
            // The second pass checks only the bare wildcard paths and collects each one whose
            // metadata is initialised, whether or not the first pass found anything.
            paths.Clear();
            paths.Add("+/");
            paths.Add("*/");
            string sNameSpace2 = string.Empty;
            string sMemMapName2 = string.Empty;
            string sSystemUri2 = string.Empty;
            foreach (string path in paths)
            {
                sMemMapName2 = string.Empty;
                sNameSpace2 = string.Empty;
                if (DoesAServerExistAlready(path, out sMemMapName2, out sNameSpace2))
                {
                    sSystemUri2 = sNameSpace2 + Uri.UriSchemeNetPipe + "://" + path;
                    string sSharedMemoryMetaDataName = string.Empty;
                    bool fMetaDataInitialised2 = GetNetNamePipeSharedMemoryMetaDataName(sMemMapName2, out sSharedMemoryMetaDataName);
                    if (fMetaDataInitialised2)
                    {
                        // A separator goes in only after an earlier entry, so two hits give
                        // "<first>, <second>" and none leaves the empty string.
                        if (!string.IsNullOrEmpty(sWildcardHost))
                            sWildcardHost = sWildcardHost + ", ";
                        sWildcardHost = sWildcardHost + sSystemUri2;
                    }
                }
            }

            return fReturn;
        }
        /// <summary>
        /// Tries the unprefixed, then Local\, then Global\ name and stops at the first mapping that
        /// opens. On false, the outputs hold the Global\ attempt. A Win32Exception from the probe
        /// propagates out of this method and out of its callers' loops.
        /// </summary>
        public static bool DoesAServerExistAlready(string path, out string sSharedMemoryName, out string sNamespace)
        {
            sNamespace = string.Empty;
            sSharedMemoryName = DeriveSharedMemoryName(path, sNamespace);
            if (IsNetNamePipeSharedMemoryMetaDataPublished(sSharedMemoryName))
                return true;
            sNamespace = "Local\\";
            sSharedMemoryName = DeriveSharedMemoryName(path, sNamespace);
            if (IsNetNamePipeSharedMemoryMetaDataPublished(sSharedMemoryName))
                return true;
            sNamespace = "Global\\";
            sSharedMemoryName = DeriveSharedMemoryName(path, sNamespace);
            if (IsNetNamePipeSharedMemoryMetaDataPublished(sSharedMemoryName))
                return true;
            return false;
        }
        public static string DeriveSharedMemoryName(string path, string sNamespace = "")
        {
            const int MaxSharedMemoryNameByteCount = 128;

            StringBuilder sb = new StringBuilder();
            sb.Append(System.Uri.UriSchemeNetPipe);
            sb.Append("://");
            sb.Append(path);
            byte[] fullPipeUriBytes = UTF8Encoding.UTF8.GetBytes(sb.ToString());
            string suffix;
            if (fullPipeUriBytes.Length >= MaxSharedMemoryNameByteCount)
            {
                using (HashAlgorithm alg = new SHA1CryptoServiceProvider())
                {
                    suffix = ":H" + Convert.ToBase64String(alg.ComputeHash(fullPipeUriBytes));
                }
            }
            else
            {
                suffix = ":E" + Convert.ToBase64String(fullPipeUriBytes);
            }
            return sNamespace + Uri.UriSchemeNetPipe + suffix;
        }

        public static bool IsNetNamePipeSharedMemoryMetaDataPublished(string sharedMemoryName)
        {
            // Opening the mapping is the whole test; nothing is read from it.
            using (SafeFileMappingHandle mappedMetaData = OpenFileMapping(FileMapRead, false, sharedMemoryName))
            {
                if (mappedMetaData.IsInvalid)
                {
                    int lastWin32Error = Marshal.GetLastWin32Error();
                    // file not found (the server or host system does not publish the service)
                    if (lastWin32Error == 0x2)
                        return false;
                    // Any error other than file-not-found is thrown rather than reported as false.
                    throw new Win32Exception(lastWin32Error);
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Opens the mapping a second time and maps a read-only view of 20 bytes from offset 0. It
        /// returns the IsInitialised flag and outputs the Guid in its default hyphenated form. If
        /// the mapping does not exist, it returns false with an empty name.
        /// </summary>
        public static bool GetNetNamePipeSharedMemoryMetaDataName(string sharedMemoryName, out string sMetaDataName)
        {
            sMetaDataName = string.Empty;
            bool fRetrun = false;
            using (SafeFileMappingHandle hMemoryMappedFile = OpenFileMapping(FileMapRead, false, sharedMemoryName))
            {
                if (hMemoryMappedFile.IsInvalid)
                {
                    int lastWin32Error = Marshal.GetLastWin32Error();
                    // file not found (the server or host system does not publish the service)
                    if (lastWin32Error == 0x2)
                        return false;
                    throw new Win32Exception(lastWin32Error);
                }

                // this will open a new View Of File..
                using (SafeViewOfFileHandle pipeEndPointMetaData = new SafeViewOfFileHandle(MapViewOfFile(hMemoryMappedFile.DangerousGetHandle(),
                                                                                (int)FileMapRead, 0, 0, Marshal.SizeOf(typeof(PipeEndpointMetaData))), false))
                {
                    // MapViewOfFile returns NULL on failure; the parameterless Win32Exception
                    // takes the last Win32 error set by that call.
                    if (pipeEndPointMetaData.IsInvalid)
                    {
                        throw new Win32Exception();
                    }

                    PipeEndpointMetaData pData = (PipeEndpointMetaData)Marshal.PtrToStructure(pipeEndPointMetaData.DangerousGetHandle(), typeof(PipeEndpointMetaData));
                    // The service server exists and is running
                    Guid g = pData.PipeGuid;
                    fRetrun = pData.IsInitialised;
                    sMetaDataName = g.ToString();
                }
            }
            return fRetrun;
        }

        /// <summary>
        /// Wraps the mapped view address so that a NULL result counts as invalid.
        /// </summary>
        private class SafeViewOfFileHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            internal SafeViewOfFileHandle()
                : base(true)
            {
            }
            internal SafeViewOfFileHandle(IntPtr handle, bool ownsHandle)
                : base(ownsHandle)
            {
                base.SetHandle(handle);
            }
            protected override bool ReleaseHandle()
            {
                return PipeInSharedMemory.CloseHandle(base.handle);
            }
        }

        public static List<PipeDetails> CatchWildcardHosts()
        {
            List<PipeDetails> availablePipes = new List<PipeDetails>();
            List<string> paths = new List<string>();
            paths.Add("+/");
            paths.Add("*/");
            paths.Add("127.0.0.1/" + SynchronizationProcessesManager.SegmentUri + "/");
            foreach (string path in paths)
            {
                string sSharedMemoryName = string.Empty;
                string sNamespace =string.Empty;
                if (DoesAServerExistAlready(path, out sSharedMemoryName, out sNamespace))
                {
                    string sMetaDataName = string.Empty;
                    PipeDetails pDetails = new PipeDetails();
                    pDetails.fIsInitialised = GetNetNamePipeSharedMemoryMetaDataName(sSharedMemoryName, out sMetaDataName);
                    pDetails.sHostAddress = sNamespace + Uri.UriSchemeNetPipe + "://" + path;
                    pDetails.sMetaHostName = sMetaDataName;
                    pDetails.lProcess = new List<PipeProcessDetails>();
                    availablePipes.Add(pDetails);
                }
            }
            return availablePipes;
        }
    }
}

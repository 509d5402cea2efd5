// Stand-in for Steamworks' SteamRemoteStorage as src/ calls it: the signed-in user's Steam Cloud
// files, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks {

    public struct RemoteStorageFileWriteAsyncComplete_t {
        public EResult m_eResult;
    }

    public struct RemoteStorageFileReadAsyncComplete_t {
        public SteamAPICall_t m_hFileReadAsync;
        public EResult m_eResult;
        public uint m_cubRead;
    }

    public static class SteamRemoteStorage {

        /// <summary>
        /// Files live only in memory and are lost when the process ends, unlike Steam, which keeps
        /// them on disk and syncs them to the cloud.
        /// </summary>
        private static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        // Files written and not forgotten, so kept in the cloud.
        private static readonly HashSet<string> persisted = new HashSet<string>();
        // The bytes each async read got, until FileReadAsyncComplete fetches them.
        private static readonly Dictionary<ulong, byte[]> reads = new Dictionary<ulong, byte[]>();

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData) {
            // This stub checks only the name and the length, with no size or quota limit, unlike
            // Steam, which fails writes that are too large.
            if(string.IsNullOrEmpty(pchFile) || cubData < 0 || cubData > pvData.Length) {
                return false;
            }
            files[pchFile] = pvData.Take(cubData).ToArray();
            persisted.Add(pchFile);
            return true;
        }

        public static int GetFileCount() {
            return files.Count;
        }

        public static bool FileExists(string pchFile) {
            return files.ContainsKey(pchFile);
        }

        public static int GetFileSize(string pchFile) {
            return files.TryGetValue(pchFile, out byte[] data) ? data.Length : 0;
        }

        public static bool FileDelete(string pchFile) {
            persisted.Remove(pchFile);
            return files.Remove(pchFile);
        }

        public static bool FileForget(string pchFile) {
            persisted.Remove(pchFile);
            return files.ContainsKey(pchFile);
        }

        public static bool FilePersisted(string pchFile) {
            return persisted.Contains(pchFile);
        }

        public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData) {
            if(!FileWrite(pchFile, pvData, (int)cubData)) {
                return SteamAPICall_t.Invalid;
            }
            return SteamAPI.Call(new RemoteStorageFileWriteAsyncComplete_t { m_eResult = EResult.k_EResultOK });
        }

        public static SteamAPICall_t FileReadAsync(string pchFile, uint nOffset, uint cubToRead) {
            if(!files.TryGetValue(pchFile, out byte[] data)) {
                return SteamAPICall_t.Invalid;
            }
            SteamAPICall_t call = SteamAPI.NewCall();
            byte[] read = data.Skip((int)nOffset).Take((int)cubToRead).ToArray();
            reads.Add(call.m_SteamAPICall, read);
            SteamAPI.Answer(call, new RemoteStorageFileReadAsyncComplete_t { m_hFileReadAsync = call, m_eResult = EResult.k_EResultOK, m_cubRead = (uint)read.Length });
            return call;
        }

        public static bool FileReadAsyncComplete(SteamAPICall_t hReadCall, byte[] pvBuffer, uint cubToRead) {
            if(!reads.TryGetValue(hReadCall.m_SteamAPICall, out byte[] read)) {
                return false;
            }
            reads.Remove(hReadCall.m_SteamAPICall);
            Array.Copy(read, pvBuffer, Math.Min(read.Length, (int)cubToRead));
            return true;
        }
    }
}

/*
 * Reads and writes files in Steam Remote Storage, through plain synchronous wrappers and through
 * async save and load that report to a caller's delegate. Each async direction allows one request
 * in flight at a time. A busy flag marks that request, and the caller's delegate waits in a shared
 * field until Steam's completion handler runs. Requests that arrive meanwhile wait in a queue,
 * which the completion handler drains in order. The two completion handlers are registered with
 * the call manager on the first async save or load.
 */
using System;
using System.Collections.Concurrent;
using Steamworks;

public static class MegaSteamCloud {

    /// <summary>
    /// Set once the completion handlers are registered; both async entry points check it first.
    /// </summary>
    private static bool Initialized { get; set; } = false;
    public static bool FileWriteBusy { get; private set; }
    public static bool FileReadBusy { get; private set; }

    private static readonly ConcurrentQueue<SaveFileInfo> fileWriteQueue = new ConcurrentQueue<SaveFileInfo>();
    private static readonly ConcurrentQueue<LoadFileInfo> fileLoadQueue = new ConcurrentQueue<LoadFileInfo>();

    /// <summary>
    /// Delegate of the request now in flight, read by the matching completion handler.
    /// </summary>
    private static volatile Action<bool> fileWriteExternalCallback;
    private static volatile Action<byte[]> fileReadExternalCallback;

    private static void Initialize() {
        MegaSteamCallManager.SetCallResult<RemoteStorageFileWriteAsyncComplete_t>(OnSaveFileAsyncComplete);
        MegaSteamCallManager.SetCallResult<RemoteStorageFileReadAsyncComplete_t>(OnLoadFileAsyncComplete);

        Initialized = true;
    }

    public static int GetFileCount() {
        return SteamRemoteStorage.GetFileCount();
    }

    public static bool FileExists(string fileName) {
        return SteamRemoteStorage.FileExists(fileName);
    }

    public static int GetFileSize(string fileName) {
        return SteamRemoteStorage.GetFileSize(fileName);
    }

    public static bool FileHasData(string fileName) {
        return TryGetFileSize(fileName, out int fileSize) && fileSize > 0;
    }

    public static bool TryGetFileSize(string fileName, out int fileSize) {
        // A missing file gives -1 and false; an existing empty file gives 0 and true, which
        // FileHasData then rejects.
        fileSize = FileExists(fileName) ? GetFileSize(fileName) : -1;
        return fileSize >= 0;
    }

    public static bool FileDelete(string fileName) {
        return SteamRemoteStorage.FileDelete(fileName);
    }

    public static bool FileForget(string fileName) {
        return SteamRemoteStorage.FileForget(fileName);
    }

    public static bool FilePersisted(string fileName) {
        return SteamRemoteStorage.FilePersisted(fileName);
    }

    public static bool SaveFile(string fileName, byte[] data) {
        // Writes synchronously; this overload writes the whole array.
        return SteamRemoteStorage.FileWrite(fileName, data, data.Length);
    }

    public static bool SaveFile(string fileName, byte[] data, int dataLength) {
        return SteamRemoteStorage.FileWrite(fileName, data, dataLength);
    }

    public static void SaveFileAsync(string fileName, byte[] data) {
        SaveFileAsync(fileName, data, (uint)data.Length);
    }

    public static void SaveFileAsync(string fileName, byte[] data, uint dataLength) {
        SaveFileAsync(fileName, data, dataLength, null);
    }

    private struct SaveFileInfo {
        public string fileName;
        public byte[] data;
        public uint dataLength;
        public Action<bool> callback;

        public SaveFileInfo(string fileName, byte[] data, uint dataLength, Action<bool> callback) {
            // These null checks run only when a request is queued; a request started at once
            // passes its data straight to Steam.
            this.fileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            this.data = data ?? throw new ArgumentNullException(nameof(data));
            this.dataLength = dataLength;
            this.callback = callback;
        }
    }

    private static void SaveFileAsync(SaveFileInfo sfi) {
        SaveFileAsync(sfi.fileName, sfi.data, sfi.dataLength, sfi.callback);
    }

    public static void SaveFileAsync(string fileName, byte[] data, uint dataLength, Action<bool> callback) {
        if(!Initialized) {
            Initialize();
        }

        // While a write is pending, the request is queued, and its delegate is called later, once
        // the queue is drained.
        if(FileWriteBusy) {
            fileWriteQueue.Enqueue(new SaveFileInfo(fileName, data, dataLength, callback));
            return;
        }

        SteamAPICall_t steamAPICall = SteamRemoteStorage.FileWriteAsync(fileName, data, dataLength);

        // Steam refused to start the write, so the caller gets false at once and the busy flag
        // stays clear.
        if(steamAPICall.Equals(SteamAPICall_t.Invalid)) {
            callback?.Invoke(false);
            return;
        }

        // No delegate is passed, so the handler registered in Initialize receives the result.
        MegaSteamCallManager.SetCallResult<RemoteStorageFileWriteAsyncComplete_t>(steamAPICall);

        FileWriteBusy = true;
        fileWriteExternalCallback = callback;
    }

    private static void OnSaveFileAsyncComplete(RemoteStorageFileWriteAsyncComplete_t pCallback, bool bIOFailure) {
        // Success needs no IO failure and an OK result code.
        fileWriteExternalCallback?.Invoke(!bIOFailure && pCallback.m_eResult == EResult.k_EResultOK);
        // Cleared before dequeuing so the next request starts right away instead of being queued
        // again; one that is rejected at once leaves it clear, so the one after it is taken too.
        FileWriteBusy = false;

        while(!FileWriteBusy && fileWriteQueue.Count > 0) {
            if(fileWriteQueue.TryDequeue(out SaveFileInfo pSaveFileInfo)) {
                SaveFileAsync(pSaveFileInfo);
            }
        }
    }

    public static void LoadFileAsync(string fileName, Action<byte[]> callback) {
        if(!Initialized) {
            Initialize();
        }

        if(FileReadBusy) {
            fileLoadQueue.Enqueue(new LoadFileInfo(fileName, callback));
            return;
        }

        // The whole file is read, from offset 0 for its current size; a missing file answers null
        // at once and starts no read.
        if(TryGetFileSize(fileName, out int fileSize)) {

            SteamAPICall_t steamAPICall = SteamRemoteStorage.FileReadAsync(fileName, 0, (uint)fileSize);

            if(steamAPICall.Equals(SteamAPICall_t.Invalid)) {
                callback?.Invoke(null);
                return;
            }

            MegaSteamCallManager.SetCallResult<RemoteStorageFileReadAsyncComplete_t>(steamAPICall);

            FileReadBusy = true;
            fileReadExternalCallback = callback;
        } else {
            callback?.Invoke(null);
        }
    }

    private struct LoadFileInfo {
        public string fileName;
        public Action<byte[]> callback;

        public LoadFileInfo(string fileName, Action<byte[]> callback) {
            this.fileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            // Unlike the public LoadFileAsync, a queued load needs a non-null delegate, so a null
            // one throws when it is queued.
            this.callback = callback ?? throw new ArgumentNullException(nameof(callback));
        }
    }

    private static void LoadFileAsync(LoadFileInfo lfi) {
        LoadFileAsync(lfi.fileName, lfi.callback);
    }

    private static void OnLoadFileAsyncComplete(RemoteStorageFileReadAsyncComplete_t pCallback, bool bIOFailure) {

        if(bIOFailure || pCallback.m_eResult != EResult.k_EResultOK) {
            fileReadExternalCallback?.Invoke(null);
        } else {
            // The buffer is sized to the byte count Steam reports, and FileReadAsyncComplete
            // copies the data into it; if any step fails, the caller gets null.
            byte[] bytes = new byte[pCallback.m_cubRead];

            if(SteamRemoteStorage.FileReadAsyncComplete(pCallback.m_hFileReadAsync, bytes, pCallback.m_cubRead)) {
                fileReadExternalCallback?.Invoke(bytes);
            } else {
                fileReadExternalCallback?.Invoke(null);
            }
        }

        FileReadBusy = false;

        // A queued read that answers at once, such as one of a missing file, starts no read, so
        // the next one is taken too.
        while(!FileReadBusy && fileLoadQueue.Count > 0) {
            if(fileLoadQueue.TryDequeue(out LoadFileInfo pLoadFileInfo)) {
                LoadFileAsync(pLoadFileInfo);
            }
        }
    }
}

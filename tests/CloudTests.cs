/*
 * Exercises MegaSteamCloud's file storage. Queued asynchronous saves and loads answer through
 * their callbacks only as Game.Frames pumps Steam, while the synchronous calls write, size, forget
 * and delete files directly.
 */
using System.Collections.Generic;
using System.Text;
using Xunit;

public class CloudTests {

    public CloudTests() {
        Game.Start();
    }

    [Fact]
    public void AsyncSavesAndLoadsRunOneAtATimeInOrder() {
        List<string> answers = new List<string>();
        // The empty name is rejected, as a write and as a missing file, while the others wait.
        string[] names = { "a.sav", "", "b.sav", "c.sav" };
        foreach(string name in names) {
            byte[] data = Encoding.UTF8.GetBytes("data of " + name);
            MegaSteamCloud.SaveFileAsync(name, data, (uint)data.Length, saved => answers.Add(name + " saved " + saved));
        }
        // Right after queuing, the writes are still pending: the busy flag is set and b.sav does
        // not exist yet.
        Assert.True(MegaSteamCloud.FileWriteBusy);
        Assert.False(MegaSteamCloud.FileExists("b.sav"));
        Game.Frames();
        Assert.False(MegaSteamCloud.FileWriteBusy);

        foreach(string name in names) {
            MegaSteamCloud.LoadFileAsync(name, bytes => answers.Add(bytes == null ? "null" : Encoding.UTF8.GetString(bytes)));
        }
        Assert.True(MegaSteamCloud.FileReadBusy);
        Game.Frames();

        // The callbacks fire in queue order, and the failed empty-name save does not stop the
        // requests behind it.
        Assert.Equal(new[] {
            "a.sav saved True", " saved False", "b.sav saved True", "c.sav saved True",
            "data of a.sav", "null", "data of b.sav", "data of c.sav",
        }, answers);
    }

    [Fact]
    public void FilesAreSizedForgottenAndDeleted() {
        List<string> answers = new List<string>();
        MegaSteamCloud.LoadFileAsync("missing.sav", bytes => answers.Add(bytes == null ? "null" : "bytes"));
        MegaSteamCloud.SaveFileAsync("", new byte[1], 1, saved => answers.Add("saved " + saved));
        // Both failures answer before any frame is pumped, unlike the queued requests above.
        Assert.Equal(new[] { "null", "saved False" }, answers);
        Assert.False(MegaSteamCloud.TryGetFileSize("missing.sav", out int size));
        // A missing file gives false and a size of -1.
        Assert.Equal(-1, size);

        int count = MegaSteamCloud.GetFileCount();
        Assert.True(MegaSteamCloud.SaveFile("empty.sav", new byte[0]));
        // The count argument limits the write: only 2 of the 3 bytes are kept, so the size read
        // back below is 2.
        Assert.True(MegaSteamCloud.SaveFile("full.sav", new byte[] { 1, 2, 3 }, 2));
        Assert.Equal(count + 2, MegaSteamCloud.GetFileCount());
        Assert.True(MegaSteamCloud.TryGetFileSize("empty.sav", out size));
        Assert.Equal(0, size);
        Assert.False(MegaSteamCloud.FileHasData("empty.sav"));
        Assert.True(MegaSteamCloud.FileHasData("full.sav"));
        Assert.Equal(2, MegaSteamCloud.GetFileSize("full.sav"));

        Assert.True(MegaSteamCloud.FilePersisted("full.sav"));
        // Forgetting drops the file from the persisted set but leaves it in place until FileDelete
        // removes it. A second delete returns false.
        Assert.True(MegaSteamCloud.FileForget("full.sav"));
        Assert.False(MegaSteamCloud.FilePersisted("full.sav"));
        Assert.True(MegaSteamCloud.FileExists("full.sav"));
        Assert.True(MegaSteamCloud.FileDelete("full.sav"));
        Assert.False(MegaSteamCloud.FileExists("full.sav"));
        Assert.False(MegaSteamCloud.FileDelete("full.sav"));
    }
}

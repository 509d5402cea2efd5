/*
 * Checks the registry that routes Steam answers and broadcasts by payload type.
 * MegaSteamCallManager takes one handler per type, a call from SteamAPI.Call is bound to its
 * type's handler with SetCallResult, and no handler runs until Game.Frames pumps the callbacks.
 * Registrations are static and outlive each test, so each test uses payload types of its own.
 */
using System.Collections.Generic;
using Steamworks;
using Xunit;

// Payloads only these tests use, so their registrations are their own.
public struct FirstAnswer_t { public int m_nValue; }
public struct SecondAnswer_t { public int m_nValue; }
public struct FirstEvent_t { public int m_nValue; }
public struct SecondEvent_t { public int m_nValue; }

public class CallManagerTests {

    /// <summary>
    /// xUnit builds a new instance for each test, so Steam is started and pumped before every one.
    /// </summary>
    public CallManagerTests() {
        Game.Start();
    }

    [Fact]
    public void HandlersRunWhenTheBoundCallAnswersAndForEachBroadcast() {
        List<int> answers = new List<int>();
        List<int> events = new List<int>();
        // A failed answer would record -1, so the expected 7 shows the call answered with the
        // value it was made with.
        Assert.True(MegaSteamCallManager.SetCallResult<FirstAnswer_t>((answer, failed) => answers.Add(failed ? -1 : answer.m_nValue)));
        Assert.True(MegaSteamCallManager.SetCallback<FirstEvent_t>(param => events.Add(param.m_nValue)));

        SteamAPICall_t call = SteamAPI.Call(new FirstAnswer_t { m_nValue = 7 });
        Assert.True(call.IsValid());
        Assert.True(call.SetCallResult<FirstAnswer_t>());
        SteamAPI.RaiseCallback(new FirstEvent_t { m_nValue = 1 });
        SteamAPI.RaiseCallback(new FirstEvent_t { m_nValue = 2 });
        Game.Frames();

        Assert.Equal(new[] { 7 }, answers);
        Assert.Equal(new[] { 1, 2 }, events);
    }

    [Fact]
    public void TheFirstRegistrationWinsANewCallRebindsAndInvalidCallsAreRefused() {
        List<string> answers = new List<string>();
        List<string> events = new List<string>();
        Assert.True(MegaSteamCallManager.SetCallResult<SecondAnswer_t>((answer, failed) => answers.Add("first " + answer.m_nValue)));
        // The refused handler never runs: no "second" entry appears below.
        Assert.False(MegaSteamCallManager.SetCallResult<SecondAnswer_t>((answer, failed) => answers.Add("second " + answer.m_nValue)));
        Assert.True(MegaSteamCallManager.SetCallback<SecondEvent_t>(param => events.Add("first")));
        Assert.False(MegaSteamCallManager.SetCallback<SecondEvent_t>(param => events.Add("second")));
        Assert.True(SteamAPICall_t.Invalid.IsInvalid());
        Assert.False(SteamAPICall_t.Invalid.SetCallResult<SecondAnswer_t>());

        Assert.True(SteamAPI.Call(new SecondAnswer_t { m_nValue = 1 }).SetCallResult<SecondAnswer_t>());
        // Binding a second call of the same type replaces the first binding. The answer carrying 1
        // is dropped, so only "first 2" is heard.
        Assert.True(SteamAPI.Call(new SecondAnswer_t { m_nValue = 2 }).SetCallResult<SecondAnswer_t>());
        SteamAPI.RaiseCallback(new SecondEvent_t());
        Game.Frames();

        Assert.Equal(new[] { "first 2" }, answers);
        Assert.Equal(new[] { "first" }, events);
    }
}

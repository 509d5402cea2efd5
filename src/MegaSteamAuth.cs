using Steamworks;

/// <summary>
/// Caches the local user's ID and keeps the handle of the last requested session ticket so it can
/// be cancelled.
/// </summary>
public static class MegaSteamAuth {

    private static CSteamID? _mySteamID;

    public static HAuthTicket AuthSessionTicketHandle { get; private set; }

    /// <summary>
    /// CSteamID of the steam client
    /// </summary>
    public static CSteamID MySteamID {
        get {
            // Queried once and then cached for the rest of the process.
            return _mySteamID ?? (CSteamID)(_mySteamID = SteamUser.GetSteamID());
        }
    }

    /// <summary>
    /// Retreive an authentication session ticket that can be sent to an entity that wishes to verify you.
    /// This ticket should not be reused.
    /// When creating ticket for use by the web API you should wait for the GetTicketForWebApiResponse_t
    /// callback indicating the ticket is ready.
    /// When creating a ticket for a game server you can begin using it immediately.
    /// </summary>
    /// <param name="ticket">Buffer that receives the binary blob containing the ticket</param>
    /// <param name="ticketLength">ticketLength containing the size of the ticket written</param>
    /// <returns>Handle to the ticket to use it to cancel the request.
    /// If the return is an invalid ticket then you shold treat it as an error</returns>
    public static HAuthTicket GetAuthSessionTicket(out byte[] ticket, out uint ticketLength) {
        // Fixed 1024-byte buffer; ticketLength tells how many bytes are actually used.
        ticket = new byte[1024];
        HAuthTicket authTicket = SteamUser.GetAuthSessionTicket(ticket, ticket.Length, out ticketLength);
        // Only the latest handle is kept, so requesting a new ticket before cancelling loses the
        // older handle.
        AuthSessionTicketHandle = authTicket;
        return authTicket;
    }

    /// <summary>
    /// Cancels a ticket requested by <see cref="GetAuthSessionTicket(out byte[], out uint)"/>.
    /// </summary>
    public static void CancelAuthTicket() {
        if(AuthSessionTicketHandle.IsValid()) {
            SteamUser.CancelAuthTicket(AuthSessionTicketHandle);
            // Reset after cancelling so a second call does nothing.
            AuthSessionTicketHandle = HAuthTicket.Invalid;
        }
    }
}

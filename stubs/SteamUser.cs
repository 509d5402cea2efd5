// Stand-in for Steamworks' SteamUser, SteamUtils and SteamApps as src/ calls them: the signed-in
// user and its auth tickets, the images SteamFriends hands out, and the game language setting.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks {

    public static class SteamUser {

        private static uint lastTicket;
        private static readonly HashSet<uint> liveTickets = new HashSet<uint>();

        public static CSteamID GetSteamID() {
            return SteamAPI.User;
        }

        /// <summary>
        /// Writes a new ticket naming the user and the ticket; Invalid when the buffer is too small.
        /// </summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket) {
            byte[] ticket = BitConverter.GetBytes(SteamAPI.User.m_SteamID).Concat(BitConverter.GetBytes(lastTicket + 1)).ToArray();
            if(cbMaxTicket < ticket.Length || pTicket.Length < ticket.Length) {
                pcbTicket = 0;
                return HAuthTicket.Invalid;
            }
            ticket.CopyTo(pTicket, 0);
            pcbTicket = (uint)ticket.Length;
            liveTickets.Add(++lastTicket);
            return new HAuthTicket { m_HAuthTicket = lastTicket };
        }

        public static void CancelAuthTicket(HAuthTicket hAuthTicket) {
            liveTickets.Remove(hAuthTicket.m_HAuthTicket);
        }
    }

    public static class SteamUtils {

        private static readonly List<(uint width, uint height, byte[] rgba)> images = new List<(uint width, uint height, byte[] rgba)>();

        /// <summary>
        /// Keeps an image and returns its handle, counted from 1.
        /// </summary>
        internal static int AddImage(uint width, uint height, byte[] rgba) {
            images.Add((width, height, rgba));
            return images.Count;
        }

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight) {
            bool known = iImage > 0 && iImage <= images.Count;
            pnWidth = known ? images[iImage - 1].width : 0;
            pnHeight = known ? images[iImage - 1].height : 0;
            return known;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) {
            if(!GetImageSize(iImage, out uint width, out uint height) || nDestBufferSize < width * height * 4) {
                return false;
            }
            images[iImage - 1].rgba.CopyTo(pubDest, 0);
            return true;
        }
    }

    public static class SteamApps {

        /// <summary>
        /// The language in the STEAM_LANGUAGE setting, else "english".
        /// </summary>
        public static string GetCurrentGameLanguage() {
            return Environment.GetEnvironmentVariable("STEAM_LANGUAGE") ?? "english";
        }
    }
}

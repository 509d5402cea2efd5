/*
 * Small Steam helpers for a Unity game: avatar loading, the game language, and opening a web page
 * in the Steam overlay. RequestMediumAvatar fetches avatars into a per-user cache of raw RGBA
 * bytes. GetMediumAvatar turns a cached image into a sprite and returns null until the data is
 * ready.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public static class MegaSteamHelper {

    /// <summary>
    /// Entries are added once per user and never removed or refreshed.
    /// </summary>
    private static readonly Dictionary<CSteamID, byte[]> mediumAvatars = new Dictionary<CSteamID, byte[]>();

    public static Sprite GetMediumAvatar(CSteamID steamID) {
        if(RequestMediumAvatar(steamID)) {
            Texture2D steamAvatar = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            // Steam's image rows run top down and the texture's bottom up, so the rows are loaded in
            // reverse order.
            byte[] image = mediumAvatars[steamID];
            byte[] rows = new byte[image.Length];
            for(int row = 0; row < 64; row++) {
                // Each row is 64 pixels of 4 bytes, so 256 bytes; row 0 lands at offset 63 * 256 =
                // 16128 and row 63 lands at 0.
                Array.Copy(image, row * 64 * 4, rows, (63 - row) * 64 * 4, 64 * 4);
            }
            steamAvatar.LoadRawTextureData(rows);
            steamAvatar.Apply();
            // The y pivot of -0.5 is relied on for placing the sprite.
            return Sprite.Create(steamAvatar, new Rect(0, 0, 64, 64), new Vector2(0.5f, -0.5f), 100);
        }
        return null;

    }

    // can't await requests, request again in next frame
    public static bool RequestMediumAvatar(CSteamID steamID) {
        if(mediumAvatars.ContainsKey(steamID)) {
            return true;
        }

        // A true result means Steam is still fetching the user's data, so nothing is read and
        // false is returned for a later retry.
        if(!SteamFriends.RequestUserInformation(steamID, false)) {
            int hImage = SteamFriends.GetMediumFriendAvatar(steamID);

            if(SteamUtils.GetImageSize(hImage, out uint width, out uint height)) {

                // Only a 64 by 64 image is cached, matching the texture size GetMediumAvatar
                // builds.
                if(width == 64 && height == 64) {
                    byte[] image = new byte[4 * (int)width * (int)height * 2];

                    if(SteamUtils.GetImageRGBA(hImage, image, image.Length)) {
                        mediumAvatars.Add(steamID, image);
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public static string GetCurrentGameLanguage() {
        return SteamApps.GetCurrentGameLanguage();
    }

    public static void OpenBrowser(string url) {
        SteamFriends.ActivateGameOverlayToWebPage(url, EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
    }
}

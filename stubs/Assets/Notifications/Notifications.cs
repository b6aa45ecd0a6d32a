// Stand-in for the Group3d Notifications package: the HUD toast. Each notification is written to
// the log and kept in order in a list that can be read back.
using System.Collections.Generic;
using UnityEngine;

namespace Group3d.Notifications
{
    public enum NotificationType
    {
        Default,
        Normal,
        Regular,
        Info,
        Positive,
        Warning,
        Error,
        TutorialUIWarn
    }

    public static class Notifications
    {
        /// <summary>
        /// Every notification sent, oldest first.
        /// </summary>
        public static readonly List<(string text, NotificationType type)> sent = new List<(string text, NotificationType type)>();

        public static void Send(string text, NotificationType type = NotificationType.Default, Sprite icon = null)
        {
            sent.Add((text, type));
            Debug.Log("[Notification " + type + "] " + text);
        }
    }
}

// Stand-in for the ELAN local notifications plugin (the device's scheduled notifications): keeps
// the scheduled ones in ELANManager.Scheduled for tests to read, prints each; cancel removes it.
using System.Collections.Generic;
using UnityEngine;

namespace Kern
{
    public enum EnumTimeType
    {
        Second
    }
}

public class ELANNotification
{
    public string title;
    public string message;
    public int delay;
    public Kern.EnumTimeType delayTypeTime;
    public bool useSound;

    public void cancel()
    {
        ELANManager.Scheduled.Remove(this);
    }
}

public static class ELANManager
{
    public static readonly List<ELANNotification> Scheduled = new List<ELANNotification>();

    public static void sendParametrizedNotification(ELANNotification notification)
    {
        Scheduled.Add(notification);
        Debug.Log("Notification in " + notification.delay + " " + notification.delayTypeTime + ": " + notification.title + ": " + notification.message);
    }

    public static void CancelAllNotifications()
    {
        Scheduled.Clear();
    }
}

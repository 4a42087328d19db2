/*
 * Schedules local notifications through ELANManager and keeps at most one per type key in a static
 * dictionary, so rescheduling a type cancels its earlier notification. Init must run before any
 * other call, since the dictionary stays null until ClearAllNotifications creates it.
 * CheckBuildings and CheckPlayer turn game timers into delays and schedule only those more than 15
 * minutes away.
 */
using Kern;
using System.Collections.Generic;

public class NotificationManager {

    private static Dictionary<string, ELANNotification> currentNotifications {get; set;}
	
	public NotificationManager() {
		
	}
	
	public static void Init(){
        ClearAllNotifications();
    }

    public static void CheckBuildings() 
    {
        NotificationManager.RemoveNotification("building_done");
        NotificationManager.RemoveNotification("goods_done");

        // Zero means no candidate yet, which works because only delays above 900 seconds are ever
        // stored.
        int minBuildingTime = 0;
        int minGoodsTime = 0;
        int current_timestamp = ServerTime.GetTime();

        foreach (CastleBuilding b in StaticData.MyCastleBuildings.Values) {
            int requestedTime = (int)b.action_end - current_timestamp;
            // Finds the soonest end among buildings with status 1, and separately among
            // GoodsBuilding types that cannot produce.
            if (b.status == 1 && requestedTime > 15 * 60 && (minBuildingTime == 0 || minBuildingTime > requestedTime))
            {
                minBuildingTime = requestedTime;
            }
            if (!b.can_produce && requestedTime > 15 * 60 && StaticData.BuildingsInfo[b.building_id].type == "GoodsBuilding" && (minGoodsTime == 0 || minGoodsTime > requestedTime))
            {
                minGoodsTime = requestedTime;
            }
        }

        if (minBuildingTime > 0) {
            NotificationManager.AddNotifications("building_done", Translations.Translate("notifications_building_done"), minBuildingTime);
        }

        if (minGoodsTime > 0) {
            NotificationManager.AddNotifications("goods_done", Translations.Translate("notifications_goods_done"), minGoodsTime);
        }
    }

    public static void CheckPlayer()
    {
        NotificationManager.RemoveNotification("discovery_points");

        if (StaticData.Player.discovery_points < StaticData.MAX_DISCOVERY_POINTS)
        {
            int requestedTime = (int)StaticData.Player.discovery_points_time - ServerTime.GetTime();
            if (StaticData.Player.discovery_points + 1 < StaticData.MAX_DISCOVERY_POINTS)
            {
                // Each point after the next adds an hour. With a maximum of 5, 3 points and 600
                // seconds to the next, the delay is 600 + 3600 * (5 - 4) = 4200.
                requestedTime += 3600 * (StaticData.MAX_DISCOVERY_POINTS - (StaticData.Player.discovery_points + 1));
            }
            if (requestedTime > 15 * 60)
            {
                NotificationManager.AddNotifications("discovery_points", Translations.Translate("notifications_discovery_full"), requestedTime);
            }
        }
    }

    public static void RemoveNotification(string type) 
    {
        if (currentNotifications.ContainsKey(type))
        {
            currentNotifications[type].cancel();
            currentNotifications.Remove(type);
        }
    }

    public static void AddNotifications(string type, string body, int seconds)
    {
        // Removing first cancels any pending notification of this type and keeps the dictionary
        // Add from throwing on a duplicate key.
        NotificationManager.RemoveNotification(type);
        ELANNotification notif = new ELANNotification();
        notif.delay = seconds;
        notif.delayTypeTime = Kern.EnumTimeType.Second;
        notif.message = body;
        notif.title = "RageWar";
        notif.useSound = true;
        ELANManager.sendParametrizedNotification(notif);

        NotificationManager.currentNotifications.Add(type, notif);
    }

    public static void ClearAllNotifications()
    {
        // Cancels every pending notification on the platform, including any not tracked in the
        // dictionary.
        ELANManager.CancelAllNotifications();
        NotificationManager.currentNotifications = new Dictionary<string, ELANNotification>();
    }
}

/*
 * Notification list: the number of new notifications and the items to show.
 */
using System.Collections.Generic;
using Models.Areas.Shared;

namespace Models.Areas.Presentation
{
    public class VMNotification
    {
        public int NumberNewNotifications { get; set; }
        public List<VMNotificationItem> items { get; set; }
    }
}

/*
 * Holds the arguments for an online storage UI notification: a status, a target, a navigation URI
 * and untyped extra data. An empty internal class sits alongside them. New arguments default their
 * target to Box. ToString renders status, target and URI as one line and prints NULL when no URI
 * is set.
 */
using System;
using System.Text;

using Microsoft.Practices.Prism.Events;

using BIU=BIUCore;

namespace BackItUp.Modules.Backup.Event
{
    class OnlineStorgeUINotificationEvent
    {
        
    }

    public class OnlineStorgeUINotificationEventArgs : System.EventArgs
    {
        public enum UIStatus
        {
            /// <summary>
            /// Starting at zero makes NetworkDisconnected the default value of a new Status.
            /// </summary>
            NetworkDisconnected = 0,
            StartToNavigate,
            OnlineStorageChecked,
            SignIn,
            SignOut,
        }

        public BIU.Models.OnlineTarget Target { get; set; }
        public UIStatus Status { get; set; }
        public Uri NavigationUri { get; set; }
        public object ExtraData { get; set; }

        public OnlineStorgeUINotificationEventArgs()
        {
            this.Target = BIU.Models.OnlineTarget.Box;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(String.Format("UIStatus: {0}; OnlineTarget: {1}; NavigationUri: {2}", Status.ToString(), Target.ToString(), null == NavigationUri ? @"NULL" : NavigationUri.ToString()));
            return sb.ToString();
        }
    }
}

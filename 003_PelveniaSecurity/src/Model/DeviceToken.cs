/*
 * Describes one registered device: its name, operating system, push token, whether push is
 * enabled, and when it was created.
 */
using System;

namespace Pelvenia.Common.Security.Model
{
    public class DeviceToken
    {
        public string Device { get; set; }
        public string OperatingSystem { get; set; }
        public string PushToken { get; set; }
        public bool PushEnabled { get; set; }
        public DateTimeOffset CreationDate { get; set; }
    }
}

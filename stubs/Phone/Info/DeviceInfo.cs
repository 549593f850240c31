// Stand-in for Microsoft.Phone.Info and Microsoft.Phone.Net.NetworkInformation: the "phone" is this
// machine, so its name, its id and its network connection are read from the machine.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Sys = System.Net.NetworkInformation;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            switch (propertyName)
            {
                // In this stub DeviceUniqueId is the SHA-1 hash of the machine name, so machines
                // sharing a name share an id, unlike the phone's per-device id.
                case "DeviceUniqueId": propertyValue = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)); return true;
                case "DeviceName": propertyValue = Environment.MachineName; return true;
                case "DeviceManufacturer": propertyValue = System.Runtime.InteropServices.RuntimeInformation.OSDescription; return true;
                default: propertyValue = null; return false;
            }
        }

        public static object GetValue(string propertyName)
        {
            object value;
            if (!TryGetValue(propertyName, out value)) throw new ArgumentOutOfRangeException("propertyName");
            return value;
        }
    }

    public static class UserExtendedProperties
    {
        /// <summary>No Microsoft account is signed in on this machine: the anonymous user id (ANID2) is absent.</summary>
        public static object GetValue(string propertyName) { return null; }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None = 0, Ethernet = 6, Wireless80211 = 71, MobileBroadbandGsm = 145, MobileBroadbandCdma = 146 }

    public static class NetworkInterface
    {
        /// <summary>The type of the machine's first working network interface.</summary>
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                var up = Up().FirstOrDefault();
                if (up == null) return NetworkInterfaceType.None;
                // Any working non-wireless interface reads as Ethernet here; unlike a phone, this
                // never reports a mobile broadband type.
                return up.NetworkInterfaceType == Sys.NetworkInterfaceType.Wireless80211 ? NetworkInterfaceType.Wireless80211 : NetworkInterfaceType.Ethernet;
            }
        }

        internal static Sys.NetworkInterface[] Up()
        {
            return Sys.NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == Sys.OperationalStatus.Up
                && n.NetworkInterfaceType != Sys.NetworkInterfaceType.Loopback).ToArray();
        }
    }

    public static class DeviceNetworkInformation
    {
        public static bool IsNetworkAvailable { get { return Sys.NetworkInterface.GetIsNetworkAvailable(); } }
        public static bool IsWiFiEnabled { get { return NetworkInterface.Up().Any(n => n.NetworkInterfaceType == Sys.NetworkInterfaceType.Wireless80211); } }
    }
}

/*
 * Lists the PCI Express links Windows reports through WMI: each PCI device's negotiated and
 * maximum link generation and width, read from the PciDevice link properties of Win32_PnPEntity.
 * Devices that report no link speed (not PCIe, or no rights to read) are skipped.
 */
using System.Collections.Generic;
using System.Management;

namespace HG_CPU_Validator
{
    internal static class PcieInspector
    {
        internal readonly record struct PcieEndpoint(
            string Name, int CurrentLinkSpeed, int CurrentLinkWidth, int MaxLinkSpeed, int MaxLinkWidth);

        // DEVPKEY_PciDevice_CurrentLinkSpeed / CurrentLinkWidth / MaxLinkSpeed / MaxLinkWidth
        private const string PciDeviceKeys = "{3AB22E31-8264-4B4E-9AF5-A8D2D8E33E62} ";
        private static readonly string[] LinkKeys =
            { PciDeviceKeys + "9", PciDeviceKeys + "10", PciDeviceKeys + "11", PciDeviceKeys + "12" };

        public static List<PcieEndpoint> GetPcieEndpoints()
        {
            var endpoints = new List<PcieEndpoint>();
            using var searcher = new ManagementObjectSearcher(
                "SELECT Name, DeviceID FROM Win32_PnPEntity WHERE DeviceID LIKE 'PCI\\\\%'");
            foreach (ManagementObject device in searcher.Get())
            {
                using (device)
                {
                    var values = new int[LinkKeys.Length];
                    var args = device.GetMethodParameters("GetDeviceProperties");
                    args["devicePropertyKeys"] = LinkKeys;
                    var output = device.InvokeMethod("GetDeviceProperties", args, null);
                    if (output?["deviceProperties"] is not ManagementBaseObject[] properties) continue;
                    foreach (var property in properties)
                    {
                        int index = System.Array.IndexOf(LinkKeys, property["KeyName"] as string);
                        if (index >= 0 && property["Data"] is not null)
                            values[index] = System.Convert.ToInt32(property["Data"]);
                    }
                    if (values[0] == 0) continue;
                    endpoints.Add(new PcieEndpoint(
                        device["Name"] as string ?? "", values[0], values[1], values[2], values[3]));
                }
            }
            return endpoints;
        }
    }
}

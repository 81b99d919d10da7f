/*
 * Reads the device's network interfaces through the Java.Net API and turns them into plain
 * NetworkInterfaceInfo and AddressInfo objects, disposing each Java wrapper once its values are
 * copied. GetNetworkInterfaces is the entry point the other public methods build on: its list
 * feeds the logger, the Wi-Fi address lookup (interfaces whose display name starts with "wlan"),
 * and the filter that picks out host-only, point-to-point and link-local addresses. Errors are
 * caught and logged, so callers get an empty or partial list, or null from DetermineWifiIps,
 * rather than an exception.
 */
namespace CALBEREL.SoldeTor.Android.Softphone2;

using System;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.SoldeTor.Logging;
using FM.IceLink;
using Java.Net;
using global::SoldeTor.Softphone.Core.Logging;
using global::SoldeTor.Softphone.Shared.Softphone2;
using NetworkInterface = Java.Net.NetworkInterface;

internal class AndroidNetworkHelper : INetworkHelper
{
    private ILogWithLevel _logger;

    public AndroidNetworkHelper(ILogWithLevel logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Interfaces that end up with no addresses are dropped, so adapters with nothing bound never
    /// reach callers; if enumeration throws midway, the interfaces collected so far are still
    /// returned.
    /// </summary>
    public IEnumerable<NetworkInterfaceInfo> GetNetworkInterfaces()
    {
        List<NetworkInterfaceInfo> nics = new List<NetworkInterfaceInfo>();
        try
        {
            using var enumerator = NetworkInterface.NetworkInterfaces;
            if (enumerator == null)
            {
                return Enumerable.Empty<NetworkInterfaceInfo>();
            }

            while (enumerator.HasMoreElements)
            {
                // The Java wrapper is disposed at the end of each iteration, after
                // ToNetworkInterfaceInfo has copied what it needs into managed objects.
                using var networkInterface = (NetworkInterface)enumerator.NextElement()!;
                if (networkInterface == null)
                {
                    continue;
                }

                NetworkInterfaceInfo info = ToNetworkInterfaceInfo(networkInterface);
                if (info.Addresses?.Any() == true)
                {
                    nics.Add(info);
                }
            }
        }
        catch (Exception exception)
        {
            this._logger.Error2(exception);
        }

        return nics;
    }

    public void LogNetworkInterfaces()
    {
        LogNetworkInterfaces(GetNetworkInterfaces());
    }

    public void LogNetworkInterfaces(IEnumerable<NetworkInterfaceInfo> nics)
    {
        try
        {
            this._logger.Info2("found nics:" + string.Join(';', nics
                      .Select(x => "nic:" + x.DisplayName + ", addresses:" +
                                   string.Join(",", x.Addresses?.Select(a => a.Address).ToArray() ?? new string[0]))));
        }
        catch (Exception exception)
        {
            this._logger.Error2(exception, "Logging network interfaces failed.");
        }
    }

    public string[] GetWifiIpAddresses(IEnumerable<NetworkInterfaceInfo> nics, AddressType[] ipVersions)
    {
        var wlanAddresses = nics
            .Where(x => x?.DisplayName?.StartsWith("wlan") == true)
            .SelectMany(x => x?.Addresses ?? Enumerable.Empty<AddressInfo>())
            .Where(x => x != null && ipVersions.Contains(x.AddressType));

        return wlanAddresses?.Select(x => x.Address).ToArray();
    }

    public IEnumerable<string> DetermineWifiIps(AddressType[] ipVersions)
    {
        try
        {
            // On an exception this method returns null, which is distinct from the empty array
            // returned when no wlan interface has a matching address.
            return GetWifiIpAddresses(GetNetworkInterfaces(), ipVersions);
        }
        catch (Exception e)
        {
            _logger.Warn2($"Manually setting private ip for connection failed. Using default mechanism as per icelink implementation: {e}");
        }

        return null;
    }

    public IEnumerable<string> GetIpsToBeFilteredOut(IEnumerable<NetworkInterfaceInfo> nics)
    {
        return nics
                .OfType<NetworkInterfaceInfo>()
                .SelectMany(
                    x =>
                    {
                        if (x.Addresses == null || !x.Addresses.Any())
                        {
                            return Enumerable.Empty<AddressInfo>();
                        }

                        LogSoftphone.Instance.Info2($"checking {x.DisplayName} for filtering");
                        return x.Addresses;
                    })
                .OfType<AddressInfo>()
                .Where(
                    x =>
                    {
                        LogSoftphone.Instance.Info2($"{x.Address ?? "null"} - prefixlength:{x.NetworkPrefixLength};AddressType:{x.AddressType}");
                        return (x.NetworkPrefixLength >= 30 &&
                                x.AddressType == AddressType.IPv4) ||
                               (x.NetworkPrefixLength == 128 &&
                                x.AddressType == AddressType.IPv6) ||
                               x.Address.StartsWith("fe");
                    })
                .Select(x => x.Address)
                .OfType<string>()
                .Distinct()
                .ToList();
    }

    public IEnumerable<string> GetIpsToBeFilteredOut()
    {
        return GetIpsToBeFilteredOut(GetNetworkInterfaces());
    }

    private static NetworkInterfaceInfo ToNetworkInterfaceInfo(NetworkInterface nic)
    {
        // Addresses keeps its default empty sequence when none are found, and GetNetworkInterfaces
        // relies on that to drop the interface.
        NetworkInterfaceInfo nicAndroidInfo = new NetworkInterfaceInfo
            { DisplayName = nic.DisplayName };
        IList<AddressInfo> addresses = ToAddressInfos(nic);
        if (addresses.Any())
        {
            nicAndroidInfo.Addresses = addresses;
        }

        return nicAndroidInfo;
    }

    private static IList<AddressInfo> ToAddressInfos(NetworkInterface nic)
    {
        IList<AddressInfo> addressInfos = new List<AddressInfo>();
        IList<InterfaceAddress>? interfaceAddresses = nic.InterfaceAddresses;
        if (interfaceAddresses == null)
        {
            return addressInfos;
        }

        foreach (var interfaceAddress in interfaceAddresses)
        {
            if (interfaceAddress == null)
            {
                continue;
            }

            var inetAddress = interfaceAddress.Address;
            if (inetAddress != null)
            {
                // The address is converted before its Java objects are disposed below.
                addressInfos.Add(ToAddressInfo(interfaceAddress));

                inetAddress.Dispose();
            }

            interfaceAddress.Dispose();
        }

        return addressInfos;
    }

    private static AddressInfo ToAddressInfo(InterfaceAddress interfaceAddress)
    {
        var inetAddress = interfaceAddress.Address;
        AddressType addressType;
        if (inetAddress is Inet4Address)
        {
            addressType = AddressType.IPv4;
        }
        else if (inetAddress is Inet6Address)
        {
            addressType = AddressType.IPv6;
        }
        else
        {
            addressType = AddressType.Invalid;
        }

        return new AddressInfo
        {
            Address = inetAddress.HostAddress?.Split('%')?[0],
            AddressType = addressType,
            NetworkPrefixLength = interfaceAddress.NetworkPrefixLength,
        };
    }
}

public class NetworkInterfaceInfo
{
    public string? DisplayName { get; set; }
    public bool IsWifi => DisplayName?.StartsWith("wlan") == true;

    public IEnumerable<AddressInfo>? Addresses { get; set; } = Enumerable.Empty<AddressInfo>();
}

public class AddressInfo
{
    public string? Address { get; set; }

    public int NetworkPrefixLength { get; set; }

    public AddressType AddressType { get; set; }
}

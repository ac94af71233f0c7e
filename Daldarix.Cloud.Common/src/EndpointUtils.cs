using System;
using System.Net;
using System.Linq;
using System.Collections.Generic;

namespace Daldarix.Cloud.Common
{
    public class EndpointUtils
    {
        /// <summary>
        /// Format an ipaddress with an http:// and :port and if not null, append path to the end
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string Format(string ipAddress, int port, string path)
        {
            // The checks are plain text matches. Any address starting with "https" is kept as is.
            // The port check can match another part of the string, e.g. port 80 against
            // "host:8080", in which case the port is not appended.
            if (!ipAddress.StartsWith("http"))
            {
                ipAddress = "http://" + ipAddress;
            }
            if (!ipAddress.Contains(":" + port.ToString()))
            {
                ipAddress = ipAddress + ":" + port.ToString();
            }
            if (!string.IsNullOrEmpty(path))
            {
                if (!ipAddress.Contains(path))
                {
                    if (!ipAddress.EndsWith("/"))
                    {
                        ipAddress += "/";
                    }
                    ipAddress += path;
                }
            }
            return ipAddress;
        }

        /// <summary>
        /// Format an ipaddress with an http:// and :port
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public static string Format(string ipAddress, int port)
        {
            return EndpointUtils.Format(ipAddress, port, string.Empty);
        }

        /// <summary>
        /// Get the localhost ip address that contains the partial match octet filter.
        /// 
        /// Usage:  if you need to get the 10.10.X.X subnet from a list of IP Addresses then
        /// calling GetLocalHostIp("10.10.") would return the 10.10 subnet.
        /// </summary>
        /// <param name="octetFilter"></param>
        /// <returns></returns>
        public static string GetLocalHostIp(string octetFilter)
        {
            // Picks the first local address whose text contains the filter. It also writes the
            // list to the console.
            IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());

            System.Console.WriteLine("Local Addresses = {0}", string.Join(", ", addresses.Select(addr => addr.ToString())));
            IPAddress thisHost = addresses
                                        .Where(addr => addr.ToString().Contains(octetFilter))
                                        .FirstOrDefault();

            System.Console.WriteLine("thisHost = {0}", thisHost);
            // Returns an empty string when no address matches the filter.
            return thisHost != null ? thisHost.ToString() : string.Empty;
        }

        /// <summary>
        /// Get a substring of an address from the left to the right and keep numOctets in it.
        /// 
        /// usage:  if you have an ip address 192.168.10.3:100
        /// calling OctetSubstring("192.168.10.3:100", 2) will return 192.168 all other characters will be removed
        /// and discarded ':100' including the base 'http://' are discarded.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="numOctetsToKeep"></param>
        /// <returns></returns>
        public static string OctetSubstring(string address, int numOctetsToKeep) {

            // Only 1 to 3 octets are accepted. Anything else, or an empty address, gives an empty
            // string.
            if (string.IsNullOrEmpty(address) || numOctetsToKeep > 3 || numOctetsToKeep < 1)
            {
                return string.Empty;
            }

            address = address.Replace("http://", string.Empty);
            address = address.Replace("https://", string.Empty);
            int colonIndex = address.IndexOf(':');
            if (colonIndex >= 0)
            {
                address = address.Remove(colonIndex);
            }

            for (int i = (4 - numOctetsToKeep); i > 0 ; i--)
                {
                    int dotIndex = address.LastIndexOf('.');
                    if (dotIndex >= 0)
                    {
                        address = address.Remove(dotIndex);
                    }
                }
            return address;
        }
    }
}

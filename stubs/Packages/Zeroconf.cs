// Replacement for Zeroconf (mDNS service discovery): real mDNS queries through
// Makaretu.Dns.Multicast, on loopback interfaces only. There is no iOS Info.plist here, so the
// iOS workaround lists are empty and resolving an empty list finds nothing.
using System.Net.NetworkInformation;
using Makaretu.Dns;

namespace Zeroconf
{
    public interface IZeroconfHost
    {
        string DisplayName { get; }
        string IPAddress { get; }
        IReadOnlyDictionary<string, Service> Services { get; }
    }

    public class Service
    {
        public int Port { get; init; }
    }

    class ZeroconfHost : IZeroconfHost
    {
        public string DisplayName { get; init; }
        public string IPAddress { get; init; }
        public IReadOnlyDictionary<string, Service> Services { get; init; }
    }

    public static class ZeroconfResolver
    {
        /// <summary>
        /// Fixed false here; the library answers according to the iOS version it runs on.
        /// </summary>
        public static bool IsiOSWorkaroundEnabled => false;

        public static Task<IReadOnlyList<string>> GetiOSDomains() => Task.FromResult<IReadOnlyList<string>>(new List<string>());

        public static IReadOnlyList<string> GetiOSInfoPlistServices(string domain) => new List<string>();

        public static Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime, int retries, int retryDelayMilliseconds)
        {
            return ResolveAsync(new[] { protocol }, scanTime, retries, retryDelayMilliseconds);
        }

        /// <summary>Asks for the PTR records of the service types and builds a host from each instance's SRV and A records.</summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(IEnumerable<string> protocols, TimeSpan scanTime, int retries, int retryDelayMilliseconds)
        {
            var types = protocols.Select(p => new DomainName(p.TrimEnd('.').EndsWith(".local") ? p.TrimEnd('.') : p.TrimEnd('.') + ".local")).ToList();
            var hosts = new List<IZeroconfHost>();
            for (int i = 0; types.Count > 0 && hosts.Count == 0 && i <= retries; i++)
            {
                if (i > 0)
                {
                    await Task.Delay(retryDelayMilliseconds);
                }
                var records = (await Listen(types, scanTime)).Select(r => r.Record).ToList();
                foreach (var ptr in records.OfType<PTRRecord>().Where(r => types.Contains(r.Name)))
                {
                    var srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name == ptr.DomainName);
                    var a = records.OfType<ARecord>().FirstOrDefault(r => srv != null && r.Name == srv.Target);
                    if (srv != null && a != null && !hosts.Any(h => h.DisplayName == ptr.DomainName.Labels[0]))
                    {
                        // Each host holds a single service with only a port, taken from A and SRV
                        // answers; in the library, a host can hold several services, with their
                        // TXT properties.
                        hosts.Add(new ZeroconfHost
                        {
                            DisplayName = ptr.DomainName.Labels[0],
                            IPAddress = a.Address.ToString(),
                            Services = new Dictionary<string, Service> { [ptr.Name.ToString()] = new Service { Port = srv.Port } }
                        });
                    }
                }
            }
            return hosts;
        }

        /// <summary>Lists the advertised service types (keys) with the addresses that answered.</summary>
        public static async Task<ILookup<string, string>> BrowseDomainsAsync(TimeSpan scanTime, int retries, int retryDelayMilliseconds)
        {
            var all = new DomainName("_services._dns-sd._udp.local");
            var found = new List<(string Type, string Address)>();
            for (int i = 0; found.Count == 0 && i <= retries; i++)
            {
                if (i > 0)
                {
                    await Task.Delay(retryDelayMilliseconds);
                }
                foreach (var (record, from) in await Listen(new[] { all }, scanTime))
                {
                    if (record is PTRRecord ptr && ptr.Name == all)
                    {
                        found.Add((ptr.DomainName.ToString(), from));
                    }
                }
            }
            return found.Distinct().ToLookup(f => f.Type, f => f.Address);
        }

        /// <summary>Sends a PTR query for each name on the loopback interfaces and collects every answer record for scanTime.</summary>
        static async Task<List<(ResourceRecord Record, string From)>> Listen(IEnumerable<DomainName> names, TimeSpan scanTime)
        {
            var records = new List<(ResourceRecord, string)>();
            using var mdns = new MulticastService(nics => nics.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback));
            mdns.AnswerReceived += (s, e) =>
            {
                lock (records)
                {
                    records.AddRange(e.Message.Answers.Concat(e.Message.AdditionalRecords).Select(r => (r, e.RemoteEndPoint.Address.ToString())));
                }
            };
            mdns.Start();
            foreach (var name in names)
            {
                mdns.SendQuery(name, type: DnsType.PTR);
            }
            await Task.Delay(scanTime);
            mdns.Stop();
            lock (records)
            {
                return records.ToList();
            }
        }
    }
}

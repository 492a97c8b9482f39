/*
 * Wraps the DnsClient LookupClient behind a late-bound COM object, so that scripts can run DNS
 * queries and get plain strings back. The setters parse loosely typed input, clamp it to a range
 * and store it in fields. Input that does not parse is ignored, so the previous value stays. Every
 * query method reads those fields at call time to build a fresh LookupClient, sends one
 * synchronous query and flattens the answers. Multi-record results become newline-separated lines,
 * and single-record types become one space-separated line; a response flagged with an error
 * becomes an empty string. FormatIPForRBL and its helpers only rewrite address text and send no
 * query.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using DnsClient;
using DnsClient.Protocol;

namespace DNSLibrary
{
    /// <summary>
    /// AutoDispatch exposes a late-bound IDispatch interface, so script clients can call every
    /// public method by name, as the VBScript sample in Help does.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class DNSResolver
    {
        /// <summary>
        /// When true, each query also turns TCP fallback off and sends the library's minimum EDNS
        /// buffer size, whatever the fallback and packet-size fields hold.
        /// </summary>
        private bool _tcponly;
        /// <summary>
        /// Readonly and never assigned, so it keeps its default of false; every LookupClient is
        /// therefore created with UseCache off.
        /// </summary>
        private readonly bool _cache;

        /// <summary>
        /// Holds the normalised text written by SetServer and is re-parsed with IPAddress.Parse on
        /// each query. While it is empty, queries use the parameterless LookupClientOptions, which
        /// takes the library's default name servers.
        /// </summary>
        private string _server = string.Empty;

        /// <summary>
        /// Whole seconds, turned into a TimeSpan with TimeSpan.FromSeconds when a client is built;
        /// SetTimeout keeps it in the range 1 to 10.
        /// </summary>
        private int _timeout = 1;
        /// <summary>
        /// Passed straight to LookupClientOptions.Retries; SetRetries keeps it in the range 1 to
        /// 10.
        /// </summary>
        private int _retries = 3;

        private bool _recursion = true;

        private bool _tcpfallback = true;
        /// <summary>
        /// Starts at the library's maximum buffer size, and SetEdnsPacketSize keeps it between the
        /// library's minimum and maximum. It is only sent when TCP-only mode is off.
        /// </summary>
        private int _ednspacketsize = DnsQueryOptions.MaximumBufferSize;

        /// <summary>
        /// Replaced by a new client on every query, so it only ever holds the client of the most
        /// recent call; no client is reused between queries.
        /// </summary>
        private LookupClient _lookupClient;

        /// <summary>
        /// Version()
        /// </summary>
        public string Version()
        {
            // Reads the name and version of the assembly that contains this class, not of the
            // calling script.
            var asm = Assembly.GetExecutingAssembly();

            return $"{asm.GetName().Name} {asm.GetName().Version}";
        }

        /// <summary>
        /// SetServer(IPv4 or IPv6 as string)
        /// </summary>
        public void SetServer(string value)
        {
            // Input that does not parse returns at once and keeps the current server; there is no
            // way through this method to clear a server once it is set.
            if (!IPAddress.TryParse(value, out var dns_server)) return;
            // Both address families store the same thing: IPAddress.ToString's canonical form, so
            // that IPAddress.Parse in the query methods is given text it can read. Any other
            // family leaves the field unchanged.
            switch (dns_server.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    _server = dns_server.ToString();
                    break;
                case AddressFamily.InterNetworkV6:
                    _server = dns_server.ToString();
                    break;
            }
        }

        /// <summary>
        /// SetTimeout(Range: 1-10) default = 1
        /// </summary>
        public void SetTimeout(string value)
        {
            // Non-numeric text leaves the timeout as it was.
            if (!int.TryParse(value, out var newValue)) return;
            // Values above 10 become 10 and values of 0 or below become 1, for example 15 gives
            // 10, -3 gives 1 and 4 stays 4.
            _timeout = newValue > 10 ? 10 : newValue <= 0 ? 1 : newValue;
        }

        /// <summary>
        /// SetRetries(Range: 1-10) default 3
        /// </summary>
        public void SetRetries(string value)
        {
            // Non-numeric text leaves the retry count as it was.
            if (!int.TryParse(value, out var newValue)) return;
            // Unlike the timeout, values of 0 or below reset to the default 3, not to 1. For
            // example, 0 gives 3, 12 gives 10 and 5 stays 5.
            _retries = newValue > 10 ? 10 : newValue <= 0 ? 3 : newValue;
        }

        /// <summary>
        /// SetRecursion(Values: 1 or 0 or true or false) default true
        /// </summary>
        public void SetRecursion(object value)
        {
            // The object is converted with ToString first, so a script can pass a boolean, a
            // number or text; a null argument throws NullReferenceException here. bool.TryParse
            // accepts "true" or "false" in any letter case.
            if (bool.TryParse(value.ToString(), out var newValue))
            {
                _recursion = newValue;
                return;
            }

            // Numeric fallback: any non-zero integer means true, so "1" and "-2" both enable
            // recursion and "0" disables it; text such as "yes" is ignored.
            if (!int.TryParse(value.ToString(), out var intValue)) return;
            _recursion = Convert.ToBoolean(intValue);
        }

        /// <summary>
        /// SetEdnsPacketSize(Range: 512-4096) default 4096
        /// </summary>
        public void SetEdnsPacketSize(string value)
        {
            // Non-numeric text leaves the packet size as it was.
            if (!int.TryParse(value, out var newValue)) return;
            // Clamps to the library's bounds: anything above the maximum becomes the maximum, and
            // anything at or below the minimum becomes the minimum. Values in between are kept as
            // they are.
            _ednspacketsize = newValue > DnsQueryOptions.MaximumBufferSize ? DnsQueryOptions.MaximumBufferSize
                : newValue <= DnsQueryOptions.MinimumBufferSize ? DnsQueryOptions.MinimumBufferSize : newValue;
        }

        /// <summary>
        /// SetTcpFallback(Values: 1 or 0 or true or false) default true
        /// </summary>
        public void SetTcpFallback(object value)
        {
            // Same parsing rules as SetRecursion: boolean text first, then any non-zero integer
            // counts as true.
            if (bool.TryParse(value.ToString(), out var newValue))
            {
                _tcpfallback = newValue;
                return;
            }

            if (!int.TryParse(value.ToString(), out var intValue)) return;
            _tcpfallback = Convert.ToBoolean(intValue);
        }

        /// <summary>
        /// SetTcpOnly(Values: 1 or 0 or true or false) default false
        /// </summary>
        public void SetTcpOnly(object value)
        {
            // Same parsing rules as SetRecursion. Turning this on also overrides the fallback flag
            // and the EDNS size when a client is built.
            if (bool.TryParse(value.ToString(), out var newValue))
            {
                _tcponly = newValue;
                return;
            }

            if (!int.TryParse(value.ToString(), out var intValue)) return;
            _tcponly = Convert.ToBoolean(intValue);
        }

        public int GetTimeout()
        {
            return _timeout;
        }

        public int GetRetries()
        {
            return _retries;
        }

        public bool GetRecursion()
        {
            return _recursion;
        }

        /// <summary>
        /// Returns the normalised address text, or an empty string when no server has been set.
        /// </summary>
        public string GetServer()
        {
            return _server;
        }

        public int GetEdnsPacketSize()
        {
            return _ednspacketsize;
        }

        /// <summary>
        /// Returns the stored flag, not the effective one: with TCP-only on, queries run without
        /// fallback even when this returns true.
        /// </summary>
        public bool GetTcpFallBack()
        {
            return _tcpfallback;
        }

        public bool GetTcpOnly()
        {
            return _tcponly;
        }

        /// <summary>
        /// Alias that gives exactly the same result as IPv4A.
        /// </summary>
        public string DNSLookup(string domain)
        {
            return IPv4A(domain);
        }

        public string A(string domain)
        {
            // deprecated
            return IPv4A(domain);
        }

        /// <summary>
        /// Returns every A address in the answer, one per line; it returns an empty string when
        /// there are none or when the response has an error.
        /// </summary>
        public string IPv4A(string domain)
        {
            // Captures the current settings into a new client. Fallback is sent only when TCP-only
            // is off, and TCP-only mode sends the minimum buffer size. Both branches build
            // identical options except that the first also names the configured server.
            _lookupClient = !string.IsNullOrEmpty(_server)
                ? new LookupClient(new LookupClientOptions(IPAddress.Parse(_server))
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                })
                : new LookupClient(new LookupClientOptions
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                });

            // Runs synchronously. Only a response flagged with HasError becomes an empty string;
            // anything that Query throws is not caught and reaches the caller.
            var dnsResult = _lookupClient.Query(domain, QueryType.A);
            if (!dnsResult.HasError)
            {
                var stringBuilder = new StringBuilder();
                // ARecords keeps only A records, so a CNAME in the answer section contributes no
                // line.
                foreach (var entry in dnsResult.Answers.ARecords())
                {
                    stringBuilder.AppendFormat("{0}{1}", entry.Address, Environment.NewLine);
                }
                return stringBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            return string.Empty;
        }

        public string AAAA(string domain)
        {
            // deprecated
            return IPv6A(domain);
        }

        /// <summary>
        /// Same pattern as IPv4A, but it queries AAAA records and writes each address in
        /// IPAddress's compressed text form.
        /// </summary>
        public string IPv6A(string domain)
        {
            _lookupClient = !string.IsNullOrEmpty(_server)
                ? new LookupClient(new LookupClientOptions(IPAddress.Parse(_server))
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                })
                : new LookupClient(new LookupClientOptions
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                });

            var dnsResult = _lookupClient.Query(domain, QueryType.AAAA);
            if (!dnsResult.HasError)
            {
                var stringBuilder = new StringBuilder();
                foreach (var entry in dnsResult.Answers.AaaaRecords())
                {
                    stringBuilder.AppendFormat("{0}{1}", entry.Address, Environment.NewLine);
                }
                return stringBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes each text string of every TXT record on its own line. A record made of several
        /// strings therefore spans several lines, and the boundaries between records are lost.
        /// </summary>
        public string TXT(string domain)
        {
            _lookupClient = !string.IsNullOrEmpty(_server)
                ? new LookupClient(new LookupClientOptions(IPAddress.Parse(_server))
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                })
                : new LookupClient(new LookupClientOptions
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                });

            var dnsResult = _lookupClient.Query(domain, QueryType.TXT);
            if (!dnsResult.HasError)
            {
                var stringBuilder = new StringBuilder();
                foreach (var entry in dnsResult.Answers.TxtRecords())
                {
                    foreach (var txt in entry.Text)
                    {
                        stringBuilder.AppendFormat("{0}{1}", txt, Environment.NewLine);
                    }
                }
                // Trailing CR or LF characters inside the last text string are removed too, not
                // only the separator that was appended.
                return stringBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the exchange host names, one per line, from lowest to highest preference; the
        /// preference numbers themselves are not included.
        /// </summary>
        public string MX(string domain)
        {
            _lookupClient = !string.IsNullOrEmpty(_server)
                ? new LookupClient(new LookupClientOptions(IPAddress.Parse(_server))
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                })
                : new LookupClient(new LookupClientOptions
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                });

            var dnsResult = _lookupClient.Query(domain, QueryType.MX);
            if (!dnsResult.HasError)
            {
                var stringBuilder = new StringBuilder();
                // OrderBy is a stable sort, so records with equal preference keep their answer
                // order; for example, preferences 20, 10, 10 come out as 10, 10, 20.
                foreach (var entry in dnsResult.Answers.MxRecords().OrderBy(obj => obj.Preference))
                {
                    // Trimming the trailing dot turns a fully qualified name such as
                    // "mail.example." into "mail.example".
                    stringBuilder.AppendFormat("{0}{1}", entry.Exchange.ToString().TrimEnd('.'),
                                               Environment.NewLine);
                }
                return stringBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            return string.Empty;
        }

        public void NameServers(string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                SetServer(input.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault());
            }
        }

        /// <summary>
        /// Counts MX records, returning 0 both for an error response and for a domain that
        /// publishes a null MX.
        /// </summary>
        public int MXCount(string domain)
        {
            _lookupClient = !string.IsNullOrEmpty(_server)
                ? new LookupClient(new LookupClientOptions(IPAddress.Parse(_server))
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                })
                : new LookupClient(new LookupClientOptions
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                });

            var dnsResult = _lookupClient.Query(domain, QueryType.MX);
            if (dnsResult.HasError) return 0;
            // A null MX has preference 0 and an exchange of just the root, which becomes empty
            // once the dot is trimmed. If any such record is present, the whole count is 0 even
            // when other MX records exist.
            if (dnsResult.Answers
                .MxRecords()
                .Any(ms => ms.Preference.Equals(0) &&
                           string.IsNullOrEmpty(ms.Exchange.ToString().TrimEnd('.'))))
            {
                return 0;
            }
            // Enumerates the answers again to count the MX records only, so other record types in
            // the answer are not counted.
            return dnsResult.Answers.MxRecords().Count();
        }

        /// <summary>
        /// Returns only the first CNAME target, without its trailing dot.
        /// </summary>
        public string CNAME(string domain)
        {
            _lookupClient = !string.IsNullOrEmpty(_server)
                ? new LookupClient(new LookupClientOptions(IPAddress.Parse(_server))
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                })
                : new LookupClient(new LookupClientOptions
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                });

            var dnsResult = _lookupClient.Query(domain, QueryType.CNAME);
            // When the response has no error but holds no CNAME, the null-conditional chain gives
            // null rather than an empty string, so a caller can receive either value for "no
            // result".
            return !dnsResult.HasError ? dnsResult.Answers.CnameRecords().FirstOrDefault()?.CanonicalName.ToString().TrimEnd('.') : string.Empty;
        }

        /// <summary>
        /// Returns each name-server host, one per line and without its trailing dot, in answer
        /// order.
        /// </summary>
        public string NS(string domain)
        {
            _lookupClient = !string.IsNullOrEmpty(_server)
                ? new LookupClient(new LookupClientOptions(IPAddress.Parse(_server))
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                })
                : new LookupClient(new LookupClientOptions
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                });

            var dnsResult = _lookupClient.Query(domain, QueryType.NS);
            if (!dnsResult.HasError)
            {
                var stringBuilder = new StringBuilder();
                foreach (var entry in dnsResult.Answers.NsRecords())
                {
                    stringBuilder.AppendFormat("{0}{1}", entry.NSDName.ToString().TrimEnd('.'),
                                               Environment.NewLine);
                }
                return stringBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the first SOA record's seven fields on one line, separated by single spaces,
        /// starting with the primary name and the responsible mailbox.
        /// </summary>
        public string SOA(string domain)
        {
            _lookupClient = !string.IsNullOrEmpty(_server)
                ? new LookupClient(new LookupClientOptions(IPAddress.Parse(_server))
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                })
                : new LookupClient(new LookupClientOptions
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                });

            var dnsResult = _lookupClient.Query(domain, QueryType.SOA);
            // Each field re-reads the first SOA record through FirstOrDefault. With no SOA record
            // every placeholder renders as empty, leaving six spaces, which Trim reduces to an
            // empty string. The two names are not trimmed of their trailing dot.
            return !dnsResult.HasError 
                ? ($"{dnsResult.Answers.SoaRecords().FirstOrDefault()?.MName} " +
                $"{dnsResult.Answers.SoaRecords().FirstOrDefault()?.RName} " +
                $"{dnsResult.Answers.SoaRecords().FirstOrDefault()?.Serial} " +
                $"{dnsResult.Answers.SoaRecords().FirstOrDefault()?.Refresh} " +
                $"{dnsResult.Answers.SoaRecords().FirstOrDefault()?.Retry} " +
                $"{dnsResult.Answers.SoaRecords().FirstOrDefault()?.Expire} " +
                $"{dnsResult.Answers.SoaRecords().FirstOrDefault()?.Minimum}").Trim() : string.Empty;
        }

        /// <summary>
        /// Returns priority, weight, port and target of the first SRV record in answer order; the
        /// records are not sorted by priority.
        /// </summary>
        public string SRV(string domain)
        {
            _lookupClient = !string.IsNullOrEmpty(_server)
                ? new LookupClient(new LookupClientOptions(IPAddress.Parse(_server))
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                })
                : new LookupClient(new LookupClientOptions
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                });

            var dnsResult = _lookupClient.Query(domain, QueryType.SRV);
            // There is no Trim here, so a response with no SRV record produces three spaces rather
            // than an empty string. The target loses its trailing dot, giving for example "10 5
            // 5060 sip.example".
            return !dnsResult.HasError 
                ? $"{dnsResult.Answers.SrvRecords().FirstOrDefault()?.Priority} " +
                  $"{dnsResult.Answers.SrvRecords().FirstOrDefault()?.Weight} " +
                  $"{dnsResult.Answers.SrvRecords().FirstOrDefault()?.Port} " +
                  $"{dnsResult.Answers.SrvRecords().FirstOrDefault()?.Target.ToString().TrimEnd('.')}" : string.Empty;
        }

        /// <summary>
        /// Returns the first CAA record as flags, tag and value; for example, flags 0, tag issue
        /// and value ca.example give: 0 issue "ca.example".
        /// </summary>
        public string CAA(string domain)
        {
            _lookupClient = !string.IsNullOrEmpty(_server)
                ? new LookupClient(new LookupClientOptions(IPAddress.Parse(_server))
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                })
                : new LookupClient(new LookupClientOptions
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                });

            var dnsResult = _lookupClient.Query(domain, QueryType.CAA);
            // The value is wrapped in double quotes only when it is non-empty. Trim removes the
            // trailing space that an empty value leaves, and it also reduces a response with no
            // CAA record to an empty string.
            return !dnsResult.HasError 
                ? ($"{dnsResult.Answers.CaaRecords().FirstOrDefault()?.Flags} " +
                  $"{dnsResult.Answers.CaaRecords().FirstOrDefault()?.Tag} " +
                  $"{(!string.IsNullOrEmpty(dnsResult.Answers.CaaRecords().FirstOrDefault()?.Value) ? $"\"{dnsResult.Answers.CaaRecords().FirstOrDefault()?.Value}\"" : string.Empty)}").Trim() : string.Empty;
        }

        /// <summary>
        /// Resolves the first PTR name for an IPv4 or IPv6 address and returns it without the
        /// trailing dot.
        /// </summary>
        public string PTR(string ipaddress)
        {
            _lookupClient = !string.IsNullOrEmpty(_server)
                ? new LookupClient(new LookupClientOptions(IPAddress.Parse(_server))
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                })
                : new LookupClient(new LookupClientOptions
                {
                    UseCache = _cache,
                    Recursion = _recursion,
                    Timeout = TimeSpan.FromSeconds(_timeout),
                    Retries = _retries,
                    UseTcpOnly = _tcponly,
                    UseTcpFallback = !_tcponly && _tcpfallback,
                    ExtendedDnsBufferSize = !_tcponly ? _ednspacketsize : DnsQueryOptions.MinimumBufferSize
                });

            // The client is built before the address is checked, so text that does not parse as an
            // IP address still creates a client but sends no query and returns an empty string.
            if (!IPAddress.TryParse(ipaddress, out var parsedIpAddress)) return string.Empty;
            // QueryReverse derives the reverse-lookup name from the parsed address, so callers
            // pass the plain address rather than an arpa name.
            var dnsResult = _lookupClient.QueryReverse(parsedIpAddress);
            // Like CNAME, this yields null rather than an empty string when the response has no
            // error but contains no PTR record.
            return !dnsResult.HasError ? dnsResult.Answers.PtrRecords().FirstOrDefault()?.PtrDomainName.ToString().TrimEnd('.') : string.Empty;
        }

        /// <summary>
        /// Builds the reversed label sequence used as a DNS blocklist prefix; the caller appends
        /// the list's zone. It sends no query.
        /// </summary>
        public string FormatIPForRBL(string ipaddress)
        {
            if (!IPAddress.TryParse(ipaddress, out var parsedIpAddress)) return string.Empty;
            switch (parsedIpAddress.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    // The pattern is not anchored and only requires four dotted numbers somewhere
                    // in the input. An address that parses but was not written as a dotted quad
                    // fails it and falls through to the empty result.
                    if (Regex.IsMatch(ipaddress, @"((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)(\.(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)){3})"))
                    {
                        return InterNetworkAsRevString(parsedIpAddress.ToString());
                    }
                    break;
                case AddressFamily.InterNetworkV6:
                    return InterNetworkV6AsRevDottedString(parsedIpAddress.ToString());
            }
            return string.Empty;
        }

        private static string InterNetworkAsRevString(string address)
        {
            // Reverses the octets only, not the digits inside each octet, and joins them with
            // dots.
            var revtarget = address.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Reverse().ToArray();
            return string.Join(".", revtarget);
        }

        private static string InterNetworkV6AsRevDottedString(string address)
        {
            // Expansion gives eight 4-digit groups. Removing the colons leaves 32 hex characters,
            // and reversing them one by one then joining with dots gives one label per nibble.
            var revtarget = ExpandIPv6Address(address).Replace(":", string.Empty).Reverse().ToArray();
            return string.Join(".", revtarget);
        }

        /// <summary>
        /// Rewrites an IPv6 text address as eight colon-separated groups of exactly four lowercase
        /// hex digits, first turning any embedded dotted IPv4 tail into two hex groups.
        /// </summary>
        private static string ExpandIPv6Address(string address)
        {
            var expandedIPAddress = string.Empty;
            var paddedIPAddress = string.Empty;
            var embeddedIPv4AsHex = string.Empty;

            if (Regex.IsMatch(address, @"((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)(\.(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)){3})"))
            {
                var matches = Regex.Matches(address, @"([0-9]{1,3})\.([0-9]{1,3})\.([0-9]{1,3})\.([0-9]{1,3})");
                foreach (var match in matches.Cast<Match>())
                {
                    for (var i = 1; i < match.Groups.Count; i++)
                    {
                        embeddedIPv4AsHex += ($"00{Convert.ToInt32(match.Groups[i].Value, 10):x}").Substring(Math.Max(0, ($"00{Convert.ToInt32(match.Groups[i].Value, 10):X}").Length - 2)) + (i == 2 ? ":" : "");
                    }
                    address = address.Replace(match.Value, embeddedIPv4AsHex.ToLowerInvariant());
                }
            }

            // Without "::" the address already has all eight groups, and only padding remains to
            // be done.
            if (address.IndexOf("::", StringComparison.Ordinal) == -1)
            {
                expandedIPAddress = address;
            }
            else
            {
                // Splitting on "::" leaves the groups before and after the gap. An empty side
                // still counts as one group, because splitting an empty string yields one element.
                var parts = address.Split(new[] { "::" }, StringSplitOptions.None);
                var groupCount = 0;
                for (var i = 0; i < parts.Length; i++)
                {
                    groupCount += parts[i].Split(':').Length;
                }

                expandedIPAddress += $"{parts[0]}:";
                // The missing groups are filled with zeros. "2001:db8::1" counts 3 groups, so 5
                // zero groups are inserted. For "::1" the count is 2 and 6 zero groups are
                // inserted, and the empty side that was counted comes back as an empty section,
                // which the padding loop then turns into "0000".
                for (var i = 0; i < 8 - groupCount; i++)
                {
                    expandedIPAddress += "0000:";
                }

                expandedIPAddress += parts[1];
            }
            // Each of the eight sections is left-padded with zeros to four digits, so "db8"
            // becomes "0db8" and an empty section becomes "0000".
            var sections = expandedIPAddress.Split(':');
            for (var i = 0; i < 8; i++)
            {
                while (sections[i].Length < 4)
                {
                    sections[i] = "0" + sections[i];
                }
                paddedIPAddress += i != 7 ? sections[i] + ":" : sections[i];
            }
            return paddedIPAddress;
        }

        /// <summary>
        /// Returns fixed usage text for script users. Nothing in it is generated from the class, so
        /// the function count and the list must be edited by hand when public methods change.
        /// </summary>
        public string Help()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("Create object of type DNSLibrary.DNSResolver");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("This object has 31 public functions:");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("\t-- SetTimeout(<int [1-10]>) * default 1");
            stringBuilder.AppendLine("\t-- SetRetries(<int [1-10]>) * default 3");
            stringBuilder.AppendLine("\t-- SetRecursion(<bool>) * default true");
            stringBuilder.AppendLine("\t-- SetServer(<string IPv4 or IPv6>) * default none");
            stringBuilder.AppendLine("\t-- SetEdnsPacketSize(<int [512-4096]>) * default 4096");
            stringBuilder.AppendLine("\t-- SetTcpFallback(<bool>) * default true");
            stringBuilder.AppendLine("\t-- SetTcpOnly(<bool>) * default false");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("\t-- GetTimeout() * returns Timeout value");
            stringBuilder.AppendLine("\t-- GetRetries() * returns Retries value");
            stringBuilder.AppendLine("\t-- GetRecursion() * returns Recursion value");
            stringBuilder.AppendLine("\t-- GetServer() * returns Server value (if any)");
            stringBuilder.AppendLine("\t-- GetEdnsPacketSize() * returns edns packet size value");
            stringBuilder.AppendLine("\t-- GetTcpFallback() * returns TCPFallback value");
            stringBuilder.AppendLine("\t-- GetTcpOnly() * returns TCPOnly value");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("\t-- Version() * returns the version number");
            stringBuilder.AppendLine("\t-- Help() * shows this help");
            stringBuilder.AppendLine("\t-- IPv4A(<Domain name>) * query IPv4 A-Record(s)");
            stringBuilder.AppendLine("\t-- A(<Domain name>) * same as IPv4A (deprecated)");
            stringBuilder.AppendLine("\t-- DNSLookup(<Domain name>) * same as IPv4A (deprecated)");
            stringBuilder.AppendLine("\t-- IPv6A(<Domain name>) * query IPv6 A-Record(s)");
            stringBuilder.AppendLine("\t-- AAAA(<Domain name>) * same as IPv6A (deprecated)");
            stringBuilder.AppendLine("\t-- CAA(<Domain name>) * query CAA-Record");
            stringBuilder.AppendLine("\t-- CNAME(<Domain name>) * query CNAME-Record(s)");
            stringBuilder.AppendLine("\t-- MX(<Domain name>) * query MX-Record(s)");
            stringBuilder.AppendLine("\t-- NS(<Domain name>) * query NS-Record(s)");
            stringBuilder.AppendLine("\t-- PTR(<IP address>) * query PTR-Record");
            stringBuilder.AppendLine("\t-- SOA(<Domain name>) * query SOA-Record");
            stringBuilder.AppendLine("\t-- SRV(<Domain name>) * query SRV-Record");
            stringBuilder.AppendLine("\t-- TXT(<Domain name>) * query TXT-Record(s)");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("Helper functions:");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("\t-- FormatIPForRBL(<IP address>) * Format IP for RBL lookups");
            stringBuilder.AppendLine("\t-- MXCount(<Domain name>) * Returns MX-Record Count");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("VBScript example:");
            stringBuilder.AppendLine();
            // The sample creates the object by the namespace-qualified class name, which is the
            // default ProgID for a COM-visible .NET class that declares no ProgId attribute.
            stringBuilder.AppendLine("Dim ObjDNS : Set ObjDNS = CreateObject(\"DNSLibrary.DNSResolver\")");
            stringBuilder.AppendLine("WScript.Echo(\"A-Record (IP4): \" & ObjDNS.IPv4A(\"domain.example\"))");
            stringBuilder.AppendLine("Set ObjDNS = Nothing");

            return stringBuilder.ToString();
        }
    }
}

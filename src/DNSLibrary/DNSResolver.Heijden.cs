/*
 * Exposes DNS lookups as a COM-callable object built on the Heijden.DNS Resolver, with scripting
 * clients such as VBScript in mind. Callers first set transport mode, timeout, retries, recursion
 * and server through string-or-object setters that clamp or ignore bad input, and then call one
 * query method per record type. Every query method copies all stored settings onto the single
 * shared Resolver instance before it queries, so a setting takes effect on the next query and not
 * before. Results come back as one string with one record per line, and any failure comes back as
 * an empty string instead of an exception.
 */
using System;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Heijden.DNS;

namespace DNSLibrary
{
    /// <summary>
    /// AutoDispatch gives COM clients late-bound IDispatch access to the public methods, which the
    /// CreateObject call in the Help text relies on.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class DNSResolver
    {
        /// <summary>
        /// Assigned nowhere in this class, so it keeps the default false and every query passes
        /// UseCache = false.
        /// </summary>
        private readonly bool _cache;
        /// <summary>
        /// Created once in the constructor and reused by every query, so its settings are
        /// overwritten from the fields below at the start of each query.
        /// </summary>
        private readonly Resolver _resolver;

        /// <summary>
        /// Empty until SetServer accepts an address, and it is passed to the resolver as it stands.
        /// </summary>
        private string _server = string.Empty;
        /// <summary>
        /// Kept in the range 1 to 10 by SetTimeout; 1 is both the default and the value used for
        /// zero or negative input.
        /// </summary>
        private int _timeout = 1;
        /// <summary>
        /// Kept in the range 1 to 10 by SetRetries; 3 is both the default and the value used for
        /// zero or negative input.
        /// </summary>
        private int _retries = 3;
        private bool _recursion = true;
        private TransportType _mode = TransportType.Tcp;

        public DNSResolver()
        {
            _resolver = new Resolver();
        }

        public string Version()
        {
            // Returns the assembly name, a space and its four-part version number.
            Assembly objAssembly = Assembly.GetExecutingAssembly();
            return objAssembly.GetName().Name + " " + objAssembly.GetName().Version;
        }

        public void SetMode(string mode)
        {
            // A null or empty mode leaves the current transport unchanged.
            if (!string.IsNullOrEmpty(mode))
            {
                // ToUpper makes the match case-insensitive, so "udp" and "Udp" both select UDP.
                switch (mode.ToUpper())
                {
                    case "UDP":
                        _mode = TransportType.Udp;
                        break;
                    case "TCP":
                        _mode = TransportType.Tcp;
                        break;
                    // Any other text falls back to TCP and does not keep the previous mode; for
                    // example "icmp" after SetMode("UDP") gives TCP.
                    default:
                        _mode = TransportType.Tcp;
                        break;
                }
            }
        }

        public int GetTimeout() => _timeout;

        public int GetRetries() => _retries;

        public bool GetRecursion() => _recursion;

        /// <summary>
        /// Any value other than Tcp is reported as "UDP".
        /// </summary>
        public string GetMode() => _mode == TransportType.Tcp ? "TCP" : "UDP";

        public string GetServer() => _server;

        public void SetServer(string value)
        {
            // Text that does not parse as an address is ignored and the previous server stays.
            if (IPAddress.TryParse(value, out IPAddress ipAddress))
            {
                switch (ipAddress.AddressFamily)
                {
                    case System.Net.Sockets.AddressFamily.InterNetwork:
                    case System.Net.Sockets.AddressFamily.InterNetworkV6:
                        // Stores the canonical text form instead of the caller's text, so "::0001"
                        // is kept as "::1".
                        _server = ipAddress.ToString();
                        break;
                }
            }
        }

        public void SetTimeout(string value)
        {
            if (int.TryParse(value, out int parsedValue))
            {
                // Input that is not an integer is ignored; "25" gives 10, "0" or "-3" gives 1, and
                // "5" gives 5.
                _timeout = parsedValue > 10 ? 10 : parsedValue <= 0 ? 1 : parsedValue;
            }
        }

        public void SetRetries(string value)
        {
            if (int.TryParse(value, out int parsedValue))
            {
                // Same clamp as SetTimeout except that zero or negative input gives 3: "0" gives
                // 3, "99" gives 10, "abc" leaves the value unchanged.
                _retries = parsedValue > 10 ? 10 : parsedValue <= 0 ? 3 : parsedValue;
            }
        }

        public void SetRecursion(object value)
        {
            // Takes an object so COM clients can pass a boolean, a number or text; "true" and
            // "False" parse in any letter case.
            if (bool.TryParse(value.ToString(), out bool parsedValue))
            {
                _recursion = parsedValue;
            }
            else if (int.TryParse(value.ToString(), out int intValue))
            {
                // Any nonzero integer means true, so the VBScript True value of -1 turns recursion
                // on and 0 turns it off; text that is neither boolean nor integer is ignored.
                _recursion = Convert.ToBoolean(intValue);
            }
        }

        /// <summary>
        /// DNSLookup and A are aliases that only forward to IPv4A.
        /// </summary>
        public string DNSLookup(string domain) => IPv4A(domain);

        public string A(string domain) => IPv4A(domain);

        public string AAAA(string domain) => IPv6A(domain);


        /// <summary>
        /// Queries A records and returns them as text, one per line.
        /// </summary>
        public string IPv4A(string domain)
        {
            // These assignments must come before Query because the setters only change fields;
            // without them the resolver would keep the settings of whichever query ran last.
            _resolver.TransportType = _mode;
            _resolver.Retries = _retries;
            _resolver.TimeOut = _timeout;
            _resolver.Recursion = _recursion;
            _resolver.UseCache = _cache;
            _resolver.DnsServer = _server;

            try
            {
                // Inside the try, so a timeout, a network error or a bad domain name ends in the
                // catch below.
                Response response = _resolver.Query(domain, QType.A);

                StringBuilder answerBuilder = new StringBuilder();
                // Each record is written through its ToString form, followed by a newline.
                foreach (RecordA record in response.RecordsA)
                {
                    answerBuilder.AppendFormat("{0}{1}", record, Environment.NewLine);
                }
                // TrimEnd strips every trailing CR or LF character, so two records give "r1\r\nr2"
                // on Windows and no records give an empty string.
                return answerBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            catch (Exception)
            {
                // Failures and empty answers both give an empty string, so a caller cannot tell
                // them apart.
                return string.Empty;
            }
        }

        /// <summary>
        /// Same steps as IPv4A, but for AAAA records.
        /// </summary>
        public string IPv6A(string domain)
        {
            _resolver.TransportType = _mode;
            _resolver.Retries = _retries;
            _resolver.TimeOut = _timeout;
            _resolver.Recursion = _recursion;
            _resolver.UseCache = _cache;
            _resolver.DnsServer = _server;

            try
            {
                Response response = _resolver.Query(domain, QType.AAAA);

                StringBuilder answerBuilder = new StringBuilder();
                foreach (RecordAAAA record in response.RecordsAAAA)
                {
                    answerBuilder.AppendFormat("{0}{1}", record, Environment.NewLine);
                }
                return answerBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same steps as IPv4A, but for TXT records.
        /// </summary>
        public string TXT(string domain)
        {
            _resolver.TransportType = _mode;
            _resolver.Retries = _retries;
            _resolver.TimeOut = _timeout;
            _resolver.Recursion = _recursion;
            _resolver.UseCache = _cache;
            _resolver.DnsServer = _server;

            try
            {
                Response response = _resolver.Query(domain, QType.TXT);

                StringBuilder answerBuilder = new StringBuilder();
                foreach (RecordTXT record in response.RecordsTXT)
                {
                    answerBuilder.AppendFormat("{0}{1}", record, Environment.NewLine);
                }
                return answerBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same steps as IPv4A, but for MX records.
        /// </summary>
        public string MX(string domain)
        {
            _resolver.TransportType = _mode;
            _resolver.Retries = _retries;
            _resolver.TimeOut = _timeout;
            _resolver.Recursion = _recursion;
            _resolver.UseCache = _cache;
            _resolver.DnsServer = _server;

            try
            {
                Response response = _resolver.Query(domain, QType.MX);

                StringBuilder answerBuilder = new StringBuilder();
                foreach (RecordMX record in response.RecordsMX)
                {
                    answerBuilder.AppendFormat("{0}{1}", record, Environment.NewLine);
                }
                return answerBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same steps as IPv4A, but for CNAME records.
        /// </summary>
        public string CNAME(string domain)
        {
            _resolver.TransportType = _mode;
            _resolver.Retries = _retries;
            _resolver.TimeOut = _timeout;
            _resolver.Recursion = _recursion;
            _resolver.UseCache = _cache;
            _resolver.DnsServer = _server;

            try
            {
                Response response = _resolver.Query(domain, QType.CNAME);

                StringBuilder answerBuilder = new StringBuilder();
                foreach (RecordCNAME record in response.RecordsCNAME)
                {
                    answerBuilder.AppendFormat("{0}{1}", record, Environment.NewLine);
                }
                return answerBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same steps as IPv4A, but for NS records.
        /// </summary>
        public string NS(string domain)
        {
            _resolver.TransportType = _mode;
            _resolver.Retries = _retries;
            _resolver.TimeOut = _timeout;
            _resolver.Recursion = _recursion;
            _resolver.UseCache = _cache;
            _resolver.DnsServer = _server;

            try
            {
                Response response = _resolver.Query(domain, QType.NS);

                StringBuilder answerBuilder = new StringBuilder();
                foreach (RecordNS record in response.RecordsNS)
                {
                    answerBuilder.AppendFormat("{0}{1}", record, Environment.NewLine);
                }
                return answerBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same steps as IPv4A, but for SOA records.
        /// </summary>
        public string SOA(string domain)
        {
            _resolver.TransportType = _mode;
            _resolver.Retries = _retries;
            _resolver.TimeOut = _timeout;
            _resolver.Recursion = _recursion;
            _resolver.UseCache = _cache;
            _resolver.DnsServer = _server;

            try
            {
                Response response = _resolver.Query(domain, QType.SOA);

                StringBuilder answerBuilder = new StringBuilder();
                foreach (RecordSOA record in response.RecordsSOA)
                {
                    answerBuilder.AppendFormat("{0}{1}", record, Environment.NewLine);
                }
                return answerBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Takes an address instead of a name and queries the PTR records of its reverse-lookup
        /// name.
        /// </summary>
        public string PTR(string ipaddress)
        {
            _resolver.TransportType = _mode;
            _resolver.Retries = _retries;
            _resolver.TimeOut = _timeout;
            _resolver.Recursion = _recursion;
            _resolver.UseCache = _cache;
            _resolver.DnsServer = _server;

            try
            {
                // Stays empty when the input is not an address, so the query below still runs with
                // an empty name and its result or exception is handled like any other.
                string queryString = string.Empty;

                if (IPAddress.TryParse(ipaddress, out IPAddress parsedIpAddress))
                {
                    // Converts the parsed IPv4 or IPv6 address into the reverse-lookup name that
                    // PTR queries use.
                    queryString = Resolver.GetArpaFromIp(parsedIpAddress);
                }
                Response response = _resolver.Query(queryString, QType.PTR);

                StringBuilder answerBuilder = new StringBuilder();
                foreach (RecordPTR record in response.RecordsPTR)
                {
                    answerBuilder.AppendFormat("{0}{1}", record, Environment.NewLine);
                }
                return answerBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds a static usage text and does not read the current settings.
        /// </summary>
        public string Help()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Create object of type DNSLibrary.DNSResolver");
            sb.AppendLine();
            // The stated count of 23 matches the public methods this class declares, Help
            // included.
            sb.AppendLine("This object has 23 public functions:");
            sb.AppendLine();
            // The defaults listed here match the field initialisers, and the ranges match the
            // clamps in SetTimeout and SetRetries.
            sb.AppendLine("\t-- SetMode(<string TCP or UDP>) * default TCP");
            sb.AppendLine("\t-- SetTimeout(<int [1-10]>) * default 1");
            sb.AppendLine("\t-- SetRetries(<int [1-10]>) * default 3");
            sb.AppendLine("\t-- SetRecursion(<bool>) * default true");
            sb.AppendLine("\t-- SetServer(<string IPv4 or IPv6>) * default none");
            sb.AppendLine();
            sb.AppendLine("\t-- GetMode() * returns Mode value");
            sb.AppendLine("\t-- GetTimeout() * returns Timeout value");
            sb.AppendLine("\t-- GetRetries() * returns Retries value");
            sb.AppendLine("\t-- GetRecursion() * returns Recursion value");
            sb.AppendLine("\t-- GetServer() * returns Server value (if any)");
            sb.AppendLine();
            sb.AppendLine("\t-- Version() * returns the version number");
            sb.AppendLine("\t-- Help() * shows this help");
            sb.AppendLine("\t-- IPv4A(<Domain name>) * query IPv4 A-Record(s)");
            sb.AppendLine("\t-- A(<Domain name>) * same as IPv4A (deprecated)");
            sb.AppendLine("\t-- DNSLookup(<Domain name>) * same as IPv4A (deprecated)");
            sb.AppendLine("\t-- IPv6A(<Domain name>) * query IPv6 A-Record(s)");
            sb.AppendLine("\t-- AAAA(<Domain name>) * same as IPv6A (deprecated)");
            sb.AppendLine("\t-- CNAME(<Domain name>) * query CNAME-Record(s)");
            sb.AppendLine("\t-- MX(<Domain name>) * query MX-Record(s)");
            sb.AppendLine("\t-- NS(<Domain name>) * query NS-Record(s)");
            sb.AppendLine("\t-- PTR(<IP address>) * query PTR-Record(s)");
            sb.AppendLine("\t-- SOA(<Domain name>) * query SOA-Record(s)");
            sb.AppendLine("\t-- TXT(<Domain name>) * query TXT-Record(s)");
            sb.AppendLine();
            // Shows the COM use that the AutoDispatch attribute allows: create the object by its
            // class name, call a query method, then release it.
            sb.AppendLine("VBScript example:");
            sb.AppendLine();
            sb.AppendLine("Dim ObjDNS : Set ObjDNS = CreateObject(\"DNSLibrary.DNSResolver\")");
            sb.AppendLine("WScript.Echo(\"A-Record (IP4): \" & ObjDNS.IPv4A(\"sample-host.example\"))");
            sb.AppendLine("Set ObjDNS = Nothing");

            return sb.ToString();
        }
    }
}

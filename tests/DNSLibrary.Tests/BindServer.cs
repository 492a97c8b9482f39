using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace DNSLibrary.Tests
{
    /// <summary>
    /// Runs a real BIND (named, in the foreground) on 127.0.0.1 and ::1, port 53, with zones/named.conf
    /// and the zone files beside it, while the tests run. It runs in a temporary copy of that folder,
    /// so what named writes stays out of the repository.
    /// </summary>
    public sealed class BindServer : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("dnslibrary-named-").FullName;
        private readonly StringBuilder _log = new StringBuilder();
        private readonly Process _named;

        public BindServer()
        {
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "zones")))
            {
                File.Copy(file, Path.Combine(_dir, Path.GetFileName(file)));
            }

            _named = new Process
            {
                StartInfo = new ProcessStartInfo("named", "-g -c named.conf")
                {
                    WorkingDirectory = _dir,
                    RedirectStandardError = true
                }
            };
            _named.ErrorDataReceived += (_, e) => { lock (_log) _log.AppendLine(e.Data); };
            _named.Start();
            _named.BeginErrorReadLine();

            var probe = new DNSResolver();
            probe.SetServer("127.0.0.1");
            for (var deadline = DateTime.UtcNow.AddSeconds(30); !Answers(probe); Thread.Sleep(200))
            {
                if (_named.HasExited || DateTime.UtcNow > deadline)
                {
                    Dispose();
                    lock (_log) throw new InvalidOperationException($"named did not answer:\n{_log}");
                }
            }
        }

        private static bool Answers(DNSResolver probe)
        {
            try
            {
                return probe.SOA("example.test").Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!_named.HasExited)
            {
                _named.Kill();
                _named.WaitForExit();
            }
            Directory.Delete(_dir, true);
        }
    }
}

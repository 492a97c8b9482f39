// Does the script host's part, as VBScript does through IDispatch: creates one DNSResolver and
// calls its public functions by name, in command line order and ignoring letter case, each name
// followed by its arguments, and prints every returned value.
// dotnet run --project example -- SetServer 127.0.0.1 IPv4A www.example.test MXCount example.test
using System;
using System.Linq;
using System.Reflection;
using DNSLibrary;

var resolver = new DNSResolver();
for (var i = 0; i < args.Length;)
{
    var method = typeof(DNSResolver).GetMethod(args[i],
        BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
    if (method == null)
    {
        Console.Error.WriteLine($"DNSResolver has no function {args[i]}");
        return 1;
    }

    var count = method.GetParameters().Length;
    if (i + 1 + count > args.Length)
    {
        Console.Error.WriteLine($"{method.Name} takes {count} argument(s)");
        return 1;
    }

    var result = method.Invoke(resolver, args.Skip(i + 1).Take(count).ToArray<object>());
    if (method.ReturnType != typeof(void))
    {
        Console.WriteLine(result);
    }
    i += 1 + count;
}
return 0;

// Runs the local HTTP stand-in for TELNELIN's own web services by hand (see LocalHttpStandIn.cs):
//   dotnet run --project stubs/LocalHttpStandIn -- <folder> [port]
// It prints its base URL, serves <folder>/files, keeps requests in <folder>/received, and stops on Ctrl+C.
namespace TELNELIN.Stubs.LocalHttpStandIn;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length is < 1 or > 2 || (args.Length == 2 && !int.TryParse(args[1], out _)))
        {
            Console.Error.WriteLine("usage: LocalHttpStandIn <folder> [port]");
            return 2;
        }
        using var standIn = LocalHttpStandIn.Start(args[0], args.Length == 2 ? int.Parse(args[1]) : 0);
        using var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        Console.WriteLine(standIn.BaseUri);
        stop.Wait();
        return 0;
    }
}

// Runs the licence server stand-in (see LicenseServer.cs) until Enter is pressed. Usage:
//   dotnet run --project stubs/LicenseServerStandIn [port]
// then start the App with TELNELIN_LICENSING_WORKER and TELNELIN_LICENSING_POLAR_API set to the printed URL.
using LicenseServerStandIn;

using var server = new LicenseServer(args.Length > 0 ? int.Parse(args[0]) : 0);
Console.WriteLine(server.BaseUri);
Console.ReadLine();

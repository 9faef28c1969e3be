// Starts the stand-in server (Peltetra API, sign-in, GitHub, Jira) on 127.0.0.1.
// Arguments: --data <file> (default: sample-data.json beside the program), --urls <url>.
using Peltetra.Stubs;

var data = Path.Combine(AppContext.BaseDirectory, "sample-data.json");
var url = "http://127.0.0.1:5080";
for (var i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--data") data = args[++i];
    else if (args[i] == "--urls") url = args[++i];
}

StubServer.Build(data, url).Run();

// Stand-in host (the phone's part): starts the app and reads typed commands, one a line, from standard
// input. Settings: --backend URL (or LANVODOR_BACKEND; the stand-in server's address by default),
// --data FOLDER (the Preferences file), --location LAT,LONG (the last known fix).
using StandInHost;

string Setting(string name, string environment, string fallback)
{
    var at = Array.IndexOf(args, "--" + name);
    return at >= 0 && at + 1 < args.Length ? args[at + 1] : Environment.GetEnvironmentVariable(environment) ?? fallback;
}

var backend = Setting("backend", "LANVODOR_BACKEND", "http://127.0.0.1:5080/");
Phone.Configure(backend.EndsWith('/') ? backend : backend + "/", Setting("data", "LANVODOR_DATA", "data"), Setting("location", "LANVODOR_LOCATION", "0.3540,32.6140"));
var phone = new Phone();
phone.Start();
for (var line = Console.ReadLine(); line != null && line.Trim() != "quit"; line = Console.ReadLine())
{
    Console.WriteLine("> " + line);
    phone.Command(line);
}

namespace Oblatix.ManicTime.Server;

/// <summary>
/// Command line: --settings &lt;file&gt;, --addadmin --username U --password P, --json.
/// </summary>
public class ServerStartupArguments
{
    public string SettingsPath { get; private set; } = Path.Combine(AppContext.BaseDirectory, "ServerSettings.json");

    public bool AddAdmin { get; private set; }

    public string Username { get; private set; } = "";

    public string Password { get; private set; } = "";

    public bool Json { get; private set; }

    public static ServerStartupArguments Parse(string[] args)
    {
        var result = new ServerStartupArguments();
        for (var i = 0; i < args.Length; i++)
        {
            string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("Missing value for " + args[i]);

            switch (args[i].ToLowerInvariant())
            {
                case "--settings": result.SettingsPath = Path.GetFullPath(Next()); break;
                case "--addadmin": result.AddAdmin = true; break;
                case "--username": result.Username = Next(); break;
                case "--password": result.Password = Next(); break;
                case "--json": result.Json = true; break;
                default: throw new ArgumentException("Unknown argument: " + args[i]);
            }
        }

        return result;
    }
}

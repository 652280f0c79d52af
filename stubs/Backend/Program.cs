// The start of the backend stand-in, written from this program's callers: it serves the backend's
// functions at http://127.0.0.1:<--port>/ and keeps its data in the folder --data names, the folder that
// the PlayFab stand-in reads as PLAYFAB_STANDIN_DATA. On start it writes that folder's titledata.json
// from the shipped content (content/ beside it) with its own address as the "Api" endpoint, and copies
// the shipped storage files (books, catalog) that the folder lacks.
using System;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var portIndex = Array.IndexOf(args, "--port");
            var dataIndex = Array.IndexOf(args, "--data");
            if (portIndex < 0 || portIndex + 1 >= args.Length || !int.TryParse(args[portIndex + 1], out var port)
                || dataIndex < 0 || dataIndex + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: Backend --port N --data FOLDER");
                return 2;
            }

            var address = $"http://127.0.0.1:{port}/";
            var data = Path.GetFullPath(args[dataIndex + 1]);
            var key = Prepare(Path.Combine(AppContext.BaseDirectory, "content"), data, address);

            var server = new Server(address, data, key);
            Console.WriteLine($"[Backend] Serving {address} from {data}");
            server.Run();
            return 0;
        }

        // Writes the title data with this server's address and returns the functions key it names.
        private static string Prepare(string content, string data, string address)
        {
            var shippedStorage = Path.Combine(content, "storage");
            foreach (var file in Directory.EnumerateFiles(shippedStorage, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(data, "storage", Path.GetRelativePath(shippedStorage, file));
                if (File.Exists(target)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            // PlayFab keeps each title data value as a string: the shipped objects are written as JSON text.
            var titleData = JsonNode.Parse(File.ReadAllText(Path.Combine(content, "titledata.json"))).AsObject();
            var api = titleData["Api"].AsObject();
            api["Endpoint"] = address;
            var published = new JsonObject();
            foreach (var (name, value) in titleData.ToList())
                published[name] = value is JsonValue text && text.TryGetValue(out string s) ? s : value.ToJsonString();
            Directory.CreateDirectory(data);
            var options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            File.WriteAllText(Path.Combine(data, "titledata.json"), published.ToJsonString(options));
            return (string)api["Key"];
        }
    }
}

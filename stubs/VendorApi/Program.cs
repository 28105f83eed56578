// Stand-in for the vendor's cloud API, which can't be had here. A small HttpListener program on
// 127.0.0.1 (port from its first argument) that keeps its state in files of its data folder (second
// argument) and answers each call with an ApiResult as the product reads it: { "status", "result" }.
//   log.jsonl                    every posted log/insert, one JSON a line
//   settings/<licenceKey>.json   what settings/update stored; settings/get answers it (edit it to play the web office)
//   backup-sizes.log             what licence/LastBackUpFileSize was given
//   productversion.json          { "<ID>": "<version>" } for productversion/get
//   notifications.json           the notifications that the API root answers
//   store/<FolderName>/<file>    what filebackup/filebackup received
// licence/isactive stands for a licence server and always refuses.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

string port = args.Length > 0 ? args[0] : "5080";
string data = Path.GetFullPath(args.Length > 1 ? args[1] : "vendor-data");
Directory.CreateDirectory(data);

var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("VendorApi on 127.0.0.1:" + port + ", data in " + data);

while (true)
{
    var context = listener.GetContext();
    try
    {
        Handle(context);
    }
    catch (Exception ex)
    {
        Reply(context, 500, ex.Message);
    }
}

void Handle(HttpListenerContext context)
{
    string route = context.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
    if (route.StartsWith("api"))
        route = route.Substring(3).Trim('/');
    byte[] body;
    using (var memory = new MemoryStream())
    {
        context.Request.InputStream.CopyTo(memory);
        body = memory.ToArray();
    }

    if (route == "filebackup/filebackup")
    {
        var form = ReadMultipart(body, context.Request.ContentType);
        string folder = Path.Combine(data, "store", Safe(Encoding.UTF8.GetString(form["FolderName"].Content)));
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(form["file"].FileName.Trim('"'))), form["file"].Content);
        Reply(context, 200, null);
        return;
    }

    string text = Encoding.UTF8.GetString(body);
    JsonNode posted = text.Trim().StartsWith("{") ? JsonNode.Parse(text) : null;
    switch (route)
    {
        case "log/insert":
            File.AppendAllText(Path.Combine(data, "log.jsonl"), posted.ToJsonString() + "\n");
            Reply(context, 200, null);
            break;
        case "settings/update":
            Directory.CreateDirectory(Path.Combine(data, "settings"));
            File.WriteAllText(SettingsFile(posted), posted.ToJsonString());
            Reply(context, 200, null);
            break;
        case "settings/get":
            string file = SettingsFile(posted);
            if (File.Exists(file))
                Reply(context, 200, JsonNode.Parse(File.ReadAllText(file)));
            else
                Reply(context, 404, null);
            break;
        case "licence/isactive":
            Reply(context, 401, "Lisans doğrulanamadı.");
            break;
        case "licence/lastbackupfilesize":
            File.AppendAllText(Path.Combine(data, "backup-sizes.log"), posted["licenceKey"] + " " + posted["filesize"] + "\n");
            Reply(context, 200, null);
            break;
        case "productversion/get":
            var versions = ReadData("productversion.json");
            string version = versions?[posted["ID"].ToString()]?.ToString();
            Reply(context, version == null ? 404 : 200, version);
            break;
        case "":
            Reply(context, 200, ReadData("notifications.json") ?? new JsonArray());
            break;
        default:
            Reply(context, 404, "Bilinmeyen adres: " + route);
            break;
    }
}

string SettingsFile(JsonNode posted)
{
    return Path.Combine(data, "settings", Safe(posted["licenceKey"].ToString().ToLowerInvariant()) + ".json");
}

JsonNode ReadData(string name)
{
    string file = Path.Combine(data, name);
    return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
}

string Safe(string name)
{
    var parts = name.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries).Where(p => p != "." && p != "..");
    return string.Join(Path.DirectorySeparatorChar, parts);
}

void Reply(HttpListenerContext context, int status, object result)
{
    var answer = new JsonObject { ["status"] = status, ["result"] = result is JsonNode node ? node : JsonValue.Create(result as string) };
    byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json";
    context.Response.ContentLength64 = bytes.Length;
    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
    context.Response.Close();
}

// multipart/form-data: each part's name, file name and bytes.
Dictionary<string, (string FileName, byte[] Content)> ReadMultipart(byte[] body, string contentType)
{
    string boundary = "--" + contentType.Split("boundary=")[1].Trim('"');
    byte[] marker = Encoding.ASCII.GetBytes(boundary);
    var parts = new Dictionary<string, (string, byte[])>();
    int start = IndexOf(body, marker, 0);
    while (start >= 0)
    {
        int headerStart = start + marker.Length + 2;
        int next = IndexOf(body, marker, headerStart);
        if (next < 0)
            break;
        int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
        string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
        string disposition = headers.Split("\r\n").First(h => h.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase));
        string name = Parameter(disposition, "name");
        byte[] content = body[(headerEnd + 4)..(next - 2)];
        parts[name] = (Parameter(disposition, "filename"), content);
        start = next;
    }
    return parts;
}

string Parameter(string header, string key)
{
    foreach (var item in header.Split(';').Select(p => p.Trim()))
        if (item.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
            return item.Substring(key.Length + 1).Trim('"');
    return null;
}

int IndexOf(byte[] haystack, byte[] needle, int from)
{
    for (int i = from; i <= haystack.Length - needle.Length; i++)
        if (haystack.AsSpan(i, needle.Length).SequenceEqual(needle))
            return i;
    return -1;
}

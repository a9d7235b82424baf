// Stand-in for a Seq server, which cannot be had here: it takes the events that Serilog.Sinks.Seq
// POSTs to /api/events/raw (newline-delimited compact JSON), writes each event line to standard
// output and answers 201 Created; any other request gets 404.
// Usage: dotnet run --project stubs/SeqServer -- [URL]   (default http://localhost:5341/)
using System;
using System.IO;
using System.Net;

var listener = new HttpListener();
listener.Prefixes.Add(args.Length > 0 ? args[0].TrimEnd('/') + "/" : "http://localhost:5341/");
listener.Start();
Console.WriteLine($"Listening on {string.Join(", ", listener.Prefixes)}");

while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    if (request.HttpMethod == "POST" && request.Url.AbsolutePath.TrimEnd('/') == "/api/events/raw")
    {
        using (var reader = new StreamReader(request.InputStream))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length > 0)
                {
                    Console.WriteLine(line);
                }
            }
        }

        context.Response.StatusCode = (int)HttpStatusCode.Created;
    }
    else
    {
        context.Response.StatusCode = (int)HttpStatusCode.NotFound;
    }

    context.Response.Close();
}

// Stand-in for the MyAdmin JSON-RPC service, which can't be had. It keeps its tickets in memory
// and answers only the calls the example makes: AddTicket, GetTicket and AddAttachment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MyAdminService {
    public static class Program
    {
        private static readonly Dictionary<long, JObject> tickets = new Dictionary<long, JObject>();
        private static readonly Dictionary<long, JArray> audits = new Dictionary<long, JArray>();
        private static long nextId = 1;

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8731/apiv1/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);

            while (true)
            {
                var context = listener.GetContext();
                JObject reply;
                try
                {
                    reply = new JObject { ["result"] = Handle(context.Request) };
                }
                catch (Exception ex)
                {
                    reply = new JObject { ["error"] = new JObject { ["name"] = ex.GetType().Name, ["message"] = ex.Message, ["stackTrace"] = ex.StackTrace } };
                }
                var body = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static JToken Handle(HttpListenerRequest request)
        {
            string json;
            string fileName = null;
            string contentType = null;
            long size = 0;

            if (request.ContentType != null && request.ContentType.StartsWith("multipart/form-data"))
            {
                // HttpUploadFile's form: the request in "JSON-RPC", the file in "file0".
                json = null;
                var boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(request.ContentType).Boundary).Value;
                var reader = new MultipartReader(boundary, request.InputStream);
                MultipartSection section;
                while ((section = reader.ReadNextSectionAsync().Result) != null)
                {
                    var disposition = ContentDispositionHeaderValue.Parse(section.ContentDisposition);
                    if (disposition.Name.Value == "JSON-RPC")
                    {
                        json = section.ReadAsStringAsync().Result;
                    }
                    else if (disposition.Name.Value == "file0")
                    {
                        fileName = HeaderUtilities.RemoveQuotes(disposition.FileName).Value;
                        contentType = section.ContentType;
                        var content = new MemoryStream();
                        section.Body.CopyTo(content);
                        size = content.Length;
                    }
                }
            }
            else
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    json = reader.ReadToEnd();
                }
            }

            var call = JObject.Parse(json);
            var parameters = call["params"];
            var now = DateTime.UtcNow.ToString("o");

            switch ((string)call["method"])
            {
                case "AddTicket":
                    var ticket = (JObject)parameters["ticket"];
                    var id = nextId++;
                    ticket["id"] = id;
                    ticket["createdAt"] = now;
                    ticket["updatedAt"] = now;
                    tickets[id] = ticket;
                    audits[id] = new JArray();
                    return id;
                case "GetTicket":
                    var getId = (long)parameters["id"];
                    return new JObject { ["ticket"] = Find(getId), ["audits"] = audits[getId] };
                case "AddAttachment":
                    var ticketId = (long)parameters["ticketId"];
                    Find(ticketId)["updatedAt"] = now;
                    var attachment = new JObject { ["id"] = nextId++, ["fileName"] = fileName, ["contentType"] = contentType, ["size"] = size, ["thumbnails"] = new JArray() };
                    var ev = new JObject { ["id"] = nextId++, ["type"] = "Attachment", ["attachments"] = new JArray(attachment) };
                    audits[ticketId].Add(new JObject { ["id"] = nextId++, ["ticketId"] = ticketId.ToString(), ["createdAt"] = now, ["events"] = new JArray(ev) });
                    return attachment;
                default:
                    throw new MissingMethodException("No method '" + call["method"] + "'");
            }
        }

        private static JObject Find(long id)
        {
            JObject ticket;
            if (!tickets.TryGetValue(id, out ticket))
            {
                throw new ArgumentException("No ticket with id " + id);
            }
            return ticket;
        }
    }
}

/*
 * Drives the client through one ticket's life. The id that AddTicket returns is the key for the
 * upload and for both reads, so the calls must run in this order. Typed calls give objects of the
 * model, while the upload's reply stays raw dictionaries that are read by key.
 */
using System;
using System.Collections.Generic;
using MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel;

namespace MyAdminApiLib.Example {
    /// <summary>
    /// Adds a ticket, uploads a file to it, reads it back, and asks for a ticket that doesn't exist.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://127.0.0.1:8731/apiv1/";
            var file = args.Length > 1 ? args[1] : "README.md";
            var invoker = new WebServerInvoker(null) { Url = url };

            var ticket = new ApiTicket(null, null, "problem", "The printer on floor 2 jams.", "Printer jams", "new", null, null, null, null);
            // Passing typeof(long) asks for the result as a long, which the cast relies on.
            var id = (long)invoker.Invoke("AddTicket", typeof(long), new { ticket });
            Console.WriteLine("Added ticket " + id);

            // The upload reply is the whole body as tokens, so the attachment sits under its
            // result key.
            var upload = (Dictionary<string, object>)invoker.HttpUploadFile(url, file, "text/plain", "AddAttachment", new { ticketId = id });
            var attachment = (Dictionary<string, object>)upload["result"];
            Console.WriteLine("Uploaded " + attachment["fileName"] + " (" + attachment["size"] + " bytes)");

            var details = (ApiTicketDetails)invoker.Invoke("GetTicket", typeof(ApiTicketDetails), new { id });
            Console.WriteLine("Ticket " + details.Ticket.Id + ": " + details.Ticket.Subject + " [" + details.Ticket.Status + "]");
            foreach (var audit in details.Audits)
            {
                foreach (var ev in audit.Events)
                {
                    foreach (var a in ev.Attachments)
                    {
                        Console.WriteLine("  attachment " + a.FileName + ", " + a.Size + " bytes");
                    }
                }
            }

            try
            {
                // An id 1000 past the new one is expected not to exist. The catch relies on the
                // service's ArgumentException arriving here as an ArgumentException.
                invoker.Invoke("GetTicket", typeof(ApiTicketDetails), new { id = id + 1000 });
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine("Missing ticket: " + ex.Message);
            }
        }
    }
}

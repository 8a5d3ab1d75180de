/*
 * Ties a list of ticket events to an audit id, a ticket id and a creation time kept as text.
 * TicketId is a string while ApiTicket.Id is a nullable double, so matching the two needs a
 * conversion.
 */
using System.Collections.Generic;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {
    public class ApiTicketAudit
    {
        public ApiTicketAudit()
        {
        }

        public ApiTicketAudit(double id, string ticketId, string createdAt, IList<ApiTicketEvent> events)
        {
            this.Id = id;
            this.TicketId = ticketId;
            this.CreatedAt = createdAt;
            this.Events = events;
        }

        public double Id { get; set; }

        public string TicketId
        {
            get; set;
        }

        public string CreatedAt
        {
            get; set;
        }

        public IList<ApiTicketEvent> Events
        {
            get; set;
        }
    }

}

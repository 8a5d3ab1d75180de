/*
 * Pairs a ticket with its audit list. The one-argument constructor sets only the ticket, so Audits
 * stays null until assigned, and neither property checks or copies its value.
 */
using System.Collections.Generic;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {
    public class ApiTicketDetails
    {
        private ApiTicket ticket;
        private IList<ApiTicketAudit> audits;

        public ApiTicketDetails()
        {
        }

        public ApiTicketDetails(ApiTicket ticket)
        {
            this.ticket = ticket;
        }

        public ApiTicket Ticket { get { return ticket; } set {
                ticket = value;
            } }

        public IList<ApiTicketAudit> Audits { get { return audits; } set {
                audits = value;
            } }
    }

}

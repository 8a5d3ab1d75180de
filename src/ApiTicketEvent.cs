/*
 * Describes one event in a ticket audit: an id, a type string, an untyped body and any
 * attachments, all assigned unchanged by the full constructor.
 */
using System;
using System.Collections.Generic;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {
    public class ApiTicketEvent
    {
        public ApiTicketEvent()
        {
        }

        public ApiTicketEvent(double id, String type, object body, IList<ApiTicketAttachment> attachments)
        {
            this.Id = id;
            this.Type = type;
            this.Body = body;
            this.Attachments = attachments;
        }

        public double Id { get; set; }

        public string Type
        {
            get; set;
        }

        /// <summary>
        /// Typed as object, so its runtime type depends on what was assigned; readers must check it
        /// before casting.
        /// </summary>
        public object Body
        {
            get; set;
        }

        public IList<ApiTicketAttachment> Attachments
        {
            get; set;
        }
    }

}

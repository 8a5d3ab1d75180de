/*
 * Holds one ticket's fields as settable properties. The empty constructor leaves everything null,
 * and the full constructor copies each argument into the matching property without checks.
 */
using System;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {
    public class ApiTicket
    {
        public ApiTicket()
        {
        }

        public ApiTicket(String url, double? id, String type, String description, String subject, String status, double? organizationId, String dueAt, String createdAt, String updatedAt)
        {
            this.Url = url;
            this.Id = id;
            this.Type = type;
            this.Description = description;
            this.Subject = subject;
            this.Status = status;
            this.OrganizationId = organizationId;
            this.DueAt = dueAt;
            this.CreatedAt = createdAt;
            this.UpdatedAt = updatedAt;
        }

        public string Url
        {
            get; set;
        }

        /// <summary>
        /// Nullable double, so a ticket with no id reads as null rather than 0; OrganizationId
        /// works the same way.
        /// </summary>
        public double? Id { get; set; }

        public string Type
        {
            get; set;
        }

        public string Description
        {
            get; set;
        }

        public string Subject
        {
            get; set;
        }

        public string Status
        {
            get; set;
        }

        public double? OrganizationId { get; set; }

        /// <summary>
        /// Dates stay as strings; nothing in this class parses or checks their format.
        /// </summary>
        public string DueAt
        {
            get; set;
        }

        public string CreatedAt
        {
            get; set;
        }

        public string UpdatedAt
        {
            get; set;
        }
    }

}

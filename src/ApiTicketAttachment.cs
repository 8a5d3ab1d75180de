/*
 * Describes one ticket attachment by id, file name, content link, content type, size and its
 * thumbnails. The full constructor assigns each argument unchanged.
 */
using System;
using System.Collections.Generic;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {
    public class ApiTicketAttachment
    {
        public ApiTicketAttachment()
        {
        }

        public ApiTicketAttachment(double id, String fileName, String contentUrl, String contentType, int size, IList<ApiTicketThumbnail> thumbnails)
        {
            this.Id = id;
            this.FileName = fileName;
            this.ContentUrl = contentUrl;
            this.ContentType = contentType;
            this.Size = size;
            // Stores the caller's list reference rather than a copy, so later changes to that list
            // show here.
            this.Thumbnails = thumbnails;
        }

        public double Id { get; set; }

        public string FileName
        {
            get; set;
        }

        public string ContentUrl
        {
            get; set;
        }

        public string ContentType
        {
            get; set;
        }

        public int Size { get; set; }

        public IList<ApiTicketThumbnail> Thumbnails
        {
            get; set;
        }
    }

}

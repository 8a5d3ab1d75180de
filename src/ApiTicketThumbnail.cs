/*
 * Describes one thumbnail by id, file name, content link, content type and size;
 * ApiTicketAttachment keeps a list of these.
 */
namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {
    public class ApiTicketThumbnail
    {
        public ApiTicketThumbnail()
        {
        }

        /// <summary>
        /// Copies each argument to its property unchanged; the empty constructor leaves Id and Size
        /// at 0 and the strings null.
        /// </summary>
        public ApiTicketThumbnail(double id, string fileName, string contentUrl, string contentType, int size)
        {
            this.Id = id;
            this.FileName = fileName;
            this.ContentUrl = contentUrl;
            this.ContentType = contentType;
            this.Size = size;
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
    }

}

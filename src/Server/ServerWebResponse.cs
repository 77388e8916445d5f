/*
 * Holds a downloaded body and its metadata; CreateWebRequestSync fills Content, ContentLength and
 * LastModified.
 */
using System; 

namespace MelleVel.Server
{
    public class ServerWebResponse
    {
		public string Url { get; set; }
        public string Content { get; set; }

        public DateTime LastModified { get; set; }

        public long ContentLength { get; set; }
        public string ContentEncoding { get; set; }
    }
}

/*
 * Holds a server URL and a Sugar string. Both are set in the constructor and can be changed only
 * from this class or its subclasses.
 */
using System;

namespace MelleVel.Server.Serializable
{
    public class ServerConfiguration
    {
        /// <summary>
        /// A protected backing field, so subclasses can change the URL directly as well as through
        /// the setter.
        /// </summary>
        protected string mUrl;
        public string URL
        {
            get
            {
                return mUrl;
            }
            protected set
            {
                mUrl = value;
            }
        }

        public string Sugar { get; protected set; }

        public ServerConfiguration(string Url, string Sugar)
        {
            this.URL = Url;
            this.Sugar = Sugar;
        }
    }
}

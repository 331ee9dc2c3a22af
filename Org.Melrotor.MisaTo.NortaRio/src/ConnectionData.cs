/*
 * Groups an HTTP request, its response, the response headers as a name-to-value map, and a numeric
 * server status.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Org.Melrotor.MisaTo.NortaRio
{
    public class ConnectionData
    {
        public HttpWebRequest request;
        public HttpWebResponse response;
        public Dictionary<string, String> HeadersResponse = null;

        public int server_status;
    }
}

/*
 * Serves read-only lookups over the shared IP list held by the IP model. Both single-item lookups
 * go through one helper that turns a missing match into 404 with a text body.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using CALBETOR.Simulators.Shared;
using CALBETOR.Simulators.Server.Model;

namespace CALBETOR.Simulators.Server.Controller
{
    public class IpController : ApiController
    {
        public HttpResponseMessage GetAllIps()
        {
            return Request.CreateResponse<List<IPInfo>>(HttpStatusCode.OK, IPModel.Instance.IPs);
        }

        public HttpResponseMessage GetIpById(int id)
        {
            // When several entries share an Id, the first one in list order is returned.
            return FoundOrNotFound(IPModel.Instance.IPs.FirstOrDefault(x => x.Id == id));
        }

        public HttpResponseMessage GetIpByAddress(string address)
        {
            // The match is an exact, case-sensitive string comparison, and the first matching
            // entry wins.
            return FoundOrNotFound(IPModel.Instance.IPs.FirstOrDefault(x => x.Address == address));
        }

        /// <summary>
        /// A null argument means no match and gives 404 with a text body; any other value gives 200
        /// with that entry.
        /// </summary>
        private HttpResponseMessage FoundOrNotFound(IPInfo ip)
        {
            if (ip != null)
            {
                return Request.CreateResponse<IPInfo>(HttpStatusCode.OK, ip);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, "IP Not Found");
            }
        }
    }
}

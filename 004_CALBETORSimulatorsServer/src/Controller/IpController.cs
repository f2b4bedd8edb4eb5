using System.Collections.Generic;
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
            // Returns the shared list as held by IPModel.
            return Request.CreateResponse<List<IPInfo>>(HttpStatusCode.OK, IPModel.Instance.IPs);
        }
    }
}

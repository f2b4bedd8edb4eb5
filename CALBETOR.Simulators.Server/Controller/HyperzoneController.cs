/*
 * Returns the hyperzones of the simulator that the id finds in the shared simulator model; an
 * unknown id gives 404 with a text body.
 */
using System.Collections.Generic;
using System.Web.Http;
using CALBETOR.Simulators.Server.Model;
using System.Net;
using System.Net.Http;
using CALBETOR.Simulators.Shared;

namespace CALBETOR.Simulators.Server.Controller
{
    public class HyperzoneController : ApiController
    {


#region GET Requests
        public HttpResponseMessage GetAllHyperzones(int id)
        {
            Simulator sim = SimulatorModel.Instance.getSimulator(id);
            if (sim != null)
            {
                // Hyperzones goes out unchanged, so a null collection is serialized as null, not
                // as an empty list.
                return Request.CreateResponse<IEnumerable<Hyperzone>>(HttpStatusCode.OK, sim.Hyperzones);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, "Simulator Not Found");
            }
        }
#endregion
    }
}

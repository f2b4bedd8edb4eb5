/*
 * Returns the channels of one simulator as one flat list, made from every zone of every hyperzone
 * of the simulator that the id finds in the shared simulator model; an unknown id gives 404 with a
 * text body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using CALBETOR.Simulators.Server.Model;
using System.Net;
using System.Net.Http;
using CALBETOR.Simulators.Shared;
using System.Json;
using System.Runtime.Serialization.Json;
using System.Web;

namespace CALBETOR.Simulators.Server.Controller
{
    public class ChannelController : ApiController
    {
        #region GET Requests
        public HttpResponseMessage GetAllChannels(int id)
        {
            Simulator sim = SimulatorModel.Instance.getSimulator(id);
            if (sim != null)
            {
                // A null Hyperzones collection counts as empty, so a simulator without hyperzones
                // gives 200 with an empty list.
                var allZones =
                from hzone in sim.Hyperzones ?? new Hyperzone[0]
                from zone in hzone.Zones
                select zone;

                Console.WriteLine(allZones);
                // The query is deferred and runs only when the response body is serialized.
                return Request.CreateResponse<IEnumerable<Channel>>(HttpStatusCode.OK, allZones);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, "Simulator Not Found");
            }
        }
        #endregion
    }
}

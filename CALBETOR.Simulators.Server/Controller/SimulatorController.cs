/*
 * Maps HTTP verbs onto the shared simulator model. GET lists simulators or finds one by id, name
 * or address, and every single-item GET goes through one helper that gives 404 on no match. POST,
 * PUT and DELETE pass the body or id to the model, whose boolean result picks the status code. Web
 * API picks each action by the prefix of its method name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using CALBETOR.Simulators.Shared;
using CALBETOR.Simulators.Server.Model;
using System.Net;
using System.Net.Http;

namespace CALBETOR.Simulators.Server.Controller
{
    public class SimulatorController : ApiController
    {
        #region GET Requests
        public HttpResponseMessage GetAllSimulators()
        {
            // Returns the model's whole list, which is empty when no simulator was added.
            return Request.CreateResponse<List<Simulator>>(
                                HttpStatusCode.OK, SimulatorModel.Instance.Simulators);
        }

        /// <summary>
        /// id selects the simulator; an unknown id gives 404 with a text body.
        /// </summary>
        public HttpResponseMessage GetSimulatorById(int id)
        {
            return FoundOrNotFound(SimulatorModel.Instance.getSimulator(id));
        }

        public HttpResponseMessage GetSimulatorByName(string name)
        {
            // The name is taken from the query string because the route holds only id; the
            // comparison is exact and case-sensitive, and the first of several same-named
            // simulators wins.
            return FoundOrNotFound(SimulatorModel.Instance.Simulators.FirstOrDefault(x => x.Name == name));
        }

        public HttpResponseMessage GetSimulatorByAddress(string address)
        {
            // The address is compared as a plain string against IPAddress, so the same host
            // written differently does not match.
            return FoundOrNotFound(SimulatorModel.Instance.Simulators.FirstOrDefault(x => x.IPAddress == address));
        }

        /// <summary>
        /// A null argument means no match and gives 404 with a text body; any other value gives 200
        /// with the simulator serialized.
        /// </summary>
        private HttpResponseMessage FoundOrNotFound(Simulator sim)
        {
            if (sim != null)
            {
                return Request.CreateResponse<Simulator>(HttpStatusCode.OK, sim);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, "Simulator Not Found");
            }
        }
        #endregion

#region POST Requests
        /// <summary>
        /// Adds the simulator and starts its unit; a unit that cannot start, such as on an
        /// address another unit holds, gives 409.
        /// </summary>
        public HttpResponseMessage PostSimulator(Simulator simulator)
        {
            if (SimulatorModel.Instance.AddSimulator(simulator))
            {
                // The 201 response echoes the posted object as the model holds it after it is
                // added.
                return Request.CreateResponse<Simulator>(HttpStatusCode.Created, simulator);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.Conflict, "Simulator Not Started");
            }
        }
#endregion

#region PUT Requests
        /// <summary>
        /// The body's Id selects the simulator whose unit takes the changed alarms, faults and
        /// tamper.
        /// </summary>
        public HttpResponseMessage PutSimulator(Simulator simulator)
        {
            // A false result gives 404, so a body whose Id matches no simulator changes nothing.
            if (SimulatorModel.Instance.UpdateSimulator(simulator))
            {
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, "Simulator Not Found");
            }
        }
#endregion

#region DELETE Requests
        public HttpResponseMessage DeleteSimulatorById(int id)
        {
            if (SimulatorModel.Instance.DeleteSimulator(id))
            {
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            else
            {
                // This 404 has no body, unlike the text bodies of the GET and PUT 404 responses.
                return Request.CreateResponse(HttpStatusCode.NotFound);
            }
        }
#endregion
    }
}

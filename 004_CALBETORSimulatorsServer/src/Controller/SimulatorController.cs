using System.Collections.Generic;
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
        /// <summary>
        /// Responds with every simulator in the model.
        /// </summary>
        public HttpResponseMessage GetAllSimulators()
        {
            return Request.CreateResponse<List<Simulator>>(
                                HttpStatusCode.OK, SimulatorModel.Instance.Simulators);
        }
        #endregion

#region DELETE Requests
        /// <summary>
        /// id selects the simulator to remove from the shared model.
        /// </summary>
        public HttpResponseMessage DeleteSimulatorById(int id)
        {
            // A false result, such as an unknown id, is reported as 404 with an empty body.
            if (SimulatorModel.Instance.DeleteSimulator(id))
            {
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.NotFound);
            }
        }
#endregion
    }
}

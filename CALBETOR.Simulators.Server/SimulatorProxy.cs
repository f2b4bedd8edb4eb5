/*
 * Wraps a simulator-control HTTP service in blocking calls that look up IP records and look up,
 * create, update or delete simulators. Every method resolves a relative path under
 * galnevel/simulatorcontrol against one shared HttpClient, waits on the async request, and reads
 * the JSON reply. Lookups call EnsureSuccessStatusCode, so an error status throws instead of
 * returning. Create, update and delete return whether the status was a success code.
 */
using CALBETOR.Simulators.Shared;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace CALBETOR.Simulators.Server
{
    public class SimulatorProxy
    {
        /// <summary>
        /// One client per proxy instance carries the base address and timeout into every request,
        /// so all calls on an instance go to the same server.
        /// </summary>
        HttpClient client = new HttpClient();

        public SimulatorProxy(Uri uri)
        {
            client.BaseAddress = uri;
            // 20 seconds per request. A request that runs longer is canceled, and reading .Result
            // or calling Wait then throws an AggregateException.
            client.Timeout = new TimeSpan(0, 0, 20);
        }

        #region IpInfo
        public List<IPInfo> GetAllIps()
        {
            HttpResponseMessage response = client.GetAsync("galnevel/simulatorcontrol/ip").Result;  // Blocking call
            response.EnsureSuccessStatusCode();
            // .Result blocks until the body is deserialized, and surfaces any read or format
            // failure as an AggregateException.
            return response.Content.ReadAsAsync<List<IPInfo>>().Result;
        }
        public IPInfo GetIpById(int id)
        {
            // The id goes into the path, so id 5 requests galnevel/simulatorcontrol/ip/5.
            HttpResponseMessage response = client.GetAsync(string.Format("galnevel/simulatorcontrol/ip/{0}", id)).Result;  // Blocking call
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsAsync<IPInfo>().Result;
            
        }
        public IPInfo GetIpByAddress(string address)
        {
            // The address is passed as a query parameter and appended as given.
            string url = "galnevel/simulatorcontrol/ip?address=" + address;
            HttpResponseMessage response = client.GetAsync(url).Result;  // Blocking call
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsAsync<IPInfo>().Result;
        }
        #endregion

        #region Simulator
        public List<Simulator> GetAllSimulators()
        {
            HttpResponseMessage response = client.GetAsync("galnevel/simulatorcontrol/simulator").Result;  // Blocking call
            response.EnsureSuccessStatusCode();
            // Deserializes the reply into a list of simulators.
            return response.Content.ReadAsAsync<List<Simulator>>().Result;
        }
        public Simulator GetSimulatorById(int id)
        {
            HttpResponseMessage response = client.GetAsync(string.Format("galnevel/simulatorcontrol/simulator/{0}", id)).Result;  // Blocking call
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsAsync<Simulator>().Result;
        }

        public Simulator GetSimulatorByName(string name)
        {
            // The name is escaped, so a name with '&' or '#' reaches the server whole.
            string url = "galnevel/simulatorcontrol/simulator?name=" + Uri.EscapeDataString(name);

            HttpResponseMessage response = client.GetAsync(url).Result;  // Blocking call
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsAsync<Simulator>().Result;
        }

        public Simulator GetSimulatorByAddress(string address)
        {
            string url = "galnevel/simulatorcontrol/simulator?address=" + address;

            HttpResponseMessage response = client.GetAsync(url).Result;  // Blocking call
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsAsync<Simulator>().Result;
        }

        public bool PostNewSimulator(Simulator simulator)
        {
            // The simulator is serialized to JSON with the formatter's default settings.
            ObjectContent<Simulator> content = new ObjectContent<Simulator>(simulator, new JsonMediaTypeFormatter());
            content.LoadIntoBufferAsync().Wait();  // sent with a Content-Length: Mono's self-host is slow to read a chunked body
            Task<HttpResponseMessage> postTask = client.PostAsync("galnevel/simulatorcontrol/simulator", content);
            // Wait blocks the calling thread until the request finishes or times out.
            postTask.Wait();
            if (postTask.IsCompleted && !postTask.IsCanceled && !postTask.IsFaulted)
                return postTask.Result.IsSuccessStatusCode;
            else
                throw new OperationCanceledException();
        }

        public bool PutSimulator(Simulator simulator)
        {
            ObjectContent<Simulator> content = new ObjectContent<Simulator>(simulator, new JsonMediaTypeFormatter());
            content.LoadIntoBufferAsync().Wait();  // sent with a Content-Length: Mono's self-host is slow to read a chunked body
            Task<HttpResponseMessage> putTask = client.PutAsync("galnevel/simulatorcontrol/simulator", content);
            putTask.Wait();
            if (putTask.IsCompleted && !putTask.IsCanceled && !putTask.IsFaulted)
                return putTask.Result.IsSuccessStatusCode;
            else
                throw new OperationCanceledException();
        }

        public bool DeleteSimulator(Simulator simulator)
        {
            // Only the Id of the simulator is used, so for Id 7 the request is DELETE
            // galnevel/simulatorcontrol/simulator/7. A null simulator throws here, before any
            // request is sent.
            Task<HttpResponseMessage> deleteTask = client.DeleteAsync(string.Format("galnevel/simulatorcontrol/simulator/{0}",simulator.Id));
            deleteTask.Wait();
            if (deleteTask.IsCompleted && !deleteTask.IsCanceled && !deleteTask.IsFaulted)
                return deleteTask.Result.IsSuccessStatusCode;
            else
                throw new OperationCanceledException();
        }
        #endregion
    }
}

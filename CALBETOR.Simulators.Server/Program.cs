/*
 * Starts a self-hosted Web API server on localhost, using a port and base path from the shared
 * constants. It adds two routes and opens the listener. It then keeps serving until Enter is
 * pressed on the console.
 */
using System;

using System.Diagnostics;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.SelfHost;


namespace CALBETOR.Simulators.Server
{
    class Program
    {
        static void Main(string[] args)
        {
            // Sends Debug output to the console as well, so it appears next to the server
            // messages.
            Debug.Listeners.Add(new TextWriterTraceListener(Console.Out));
            var config = new HttpSelfHostConfiguration("http://localhost:" + Shared.SimulatorConstants.SimulatorServerDefaultPort + "/" + Shared.SimulatorConstants.SimulatorServerBase);

            // Matches two-segment paths such as simulator/3, which goes to SimulatorController
            // with id 3; without the id segment the collection actions are used.
            config.Routes.MapHttpRoute(
                name : "API Default",
                routeTemplate : "{controller}/{id}",
                defaults : new { id = RouteParameter.Optional });

            // Matches nested paths such as simulator/3/channel. These have more segments than the
            // first route allows, so they fall through to this route.
            config.Routes.MapHttpRoute(
                name: "Zone Controller",
                routeTemplate: "simulator/{simulatorid}/{controller}/{channelid}",
                defaults: new { channelid = RouteParameter.Optional });


            // Leaving the using block after Enter disposes the server, which stops it from
            // listening.
            using (HttpSelfHostServer svr = new HttpSelfHostServer(config))
            {
                try
                {
                    // Wait blocks until the listener is open and wraps any failure in an
                    // AggregateException.
                    svr.OpenAsync().Wait();
                }
                catch (AggregateException e) when (e.InnerException is NullReferenceException && e.InnerException.TargetSite.Name == "BeginAcceptChannel")
                {
                    // Mono's channel listener may hand BeginAcceptChannel a null accept result after
                    // its accept has already started; the accept completes and the server serves.
                }

                Console.WriteLine("Examplecorp APU Simulator Server" + Environment.NewLine +
                                  "Copyright (c) Examplecorp Inc. 2012");

                Console.WriteLine("Server Started.");
                Console.WriteLine("Press Enter to quit.");
                // Blocking here keeps the process and the server alive; any line of input, even an
                // empty one, ends it.
                Console.ReadLine();
            }
        }
    }
}

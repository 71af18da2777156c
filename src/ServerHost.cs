/*
 * Self-hosts the Web API on localhost at the port from settings, answering in JSON only. The
 * constructor sets formatters, timeouts, the exception filter and the route. It then builds an
 * Autofac container that reads the scoreboard list from file and creates one sender shared by the
 * cook and count services. Both services' timers start there, before the server is opened. Any
 * failure along the way is logged and swallowed, leaving the host without a running server.
 * Dispose closes and releases the server if one was created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web.Http;
using Autofac;
using Autofac.Integration.WebApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using NLog;
using LormeDor.ScoreboardWinService.Configs;
using LormeDor.ScoreboardWinService.Filters;
using LormeDor.ScoreboardWinService.ScoreboardCore;
using LormeDor.ScoreboardWinService.Services;

namespace LormeDor.ScoreboardWinService
{
    class ServerHost : IDisposable
    {
        private static ILogger _logger = LogManager.GetCurrentClassLogger();
        private static readonly Uri BaseAddress = new Uri($"http://localhost:{Properties.Settings.Default.ServerPort}");
        /// <summary>
        /// The only reference to the count service, which is not registered in the container and
        /// works solely through its own timer.
        /// </summary>
        private static ICountScoreboardService _counterService;
        private System.Web.Http.SelfHost.HttpSelfHostServer server;

        public ServerHost()
        {
            try
            {
                _logger.Info("Starting server...");

                var config = new System.Web.Http.SelfHost.HttpSelfHostConfiguration(BaseAddress);

                // With the XML and form-url-encoded formatters removed, only JSON is read and
                // written. Property names are camelCase, and enums are written as camelCase
                // strings, so CookingPlace.Kitchen serializes as "kitchen".
                config.Formatters.Remove(config.Formatters.XmlFormatter);
                config.Formatters.Remove(config.Formatters.FormUrlEncodedFormatter);
                config.Formatters.JsonFormatter.SerializerSettings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                config.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                config.Formatters.JsonFormatter.UseDataContractJsonSerializer = false;
                config.Formatters.JsonFormatter.SerializerSettings.Converters.Add(new StringEnumConverter { CamelCaseText = true });
                config.ReceiveTimeout = TimeSpan.FromSeconds(60);
                config.SendTimeout = TimeSpan.FromSeconds(60);
                config.IncludeErrorDetailPolicy = System.Web.Http.IncludeErrorDetailPolicy.Always;

                config.Filters.Add(new ExceptionFilter());

                // The action segment lets ScoreboardController's Order actions answer at
                // Scoreboard/Order. The id is optional, so a POST needs none and a DELETE can
                // carry one.
                config.Routes.MapHttpRoute("API Default", "{controller}/{action}/{id}",
                                   new { id = System.Web.Http.RouteParameter.Optional });

                var container = BuildServicesContainer(config);
                config.DependencyResolver = new AutofacWebApiDependencyResolver(container);

                server = new System.Web.Http.SelfHost.HttpSelfHostServer(config);
                // Waited for, so the success line follows the open and a bind failure reaches this
                // catch.
                server.OpenAsync().Wait();
                _logger.Info($"Server started sucessfuly, listening on {BaseAddress}");
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Server startup failed");
            }
        }

        public void Dispose()
        {
            server?.CloseAsync();
            server?.Dispose();
        }

        private static ScoreboardsNetConfig ReadScoreboardsConfig()
        {
            // Reads Configs/scoreboards.json next to the executable. A missing file or bad JSON
            // throws, which the constructor's catch logs, and the server is then never opened.
            var path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs", "scoreboards.json");
            string json = System.IO.File.ReadAllText(path);
            return JsonConvert.DeserializeObject<ScoreboardsNetConfig>(json);
        }
        private static IContainer BuildServicesContainer(System.Web.Http.SelfHost.HttpSelfHostConfiguration config)
        {
            var builder = new ContainerBuilder();

            builder.RegisterApiControllers(Assembly.GetExecutingAssembly());
            builder.RegisterWebApiFilterProvider(config);

            var cfg = ReadScoreboardsConfig();
            var cook = cfg.CookScoreboards.Select(c => new Scoreboard(c.Ip, c.Mac, c.Port)).ToArray();
            var count = cfg.CountScoreboards.Select(c => new Scoreboard(c.Ip, c.Mac, c.Port)).ToArray();
            _logger.Info("Found cook scoreboards in config:");
            foreach (var scoreboard in cook)
            {
                _logger.Info($"{scoreboard.Ip}:{scoreboard.Port} Mac:{scoreboard.Mac}");
            }
            _logger.Info("Found count scoreboards in config:");
            foreach (var scoreboard in count)
            {
                _logger.Info($"{scoreboard.Ip}:{scoreboard.Port} Mac:{scoreboard.Mac}");
            }

            // One sender is shared by both services. Creating each service starts its timer right
            // here, so the cook service's first sync runs before the server is listening.
            var sender = new ScoreboardSender(5002, cook, count);
            var cookService = new CookScoreboardService(sender);
            _counterService = new CountScoreboardService(sender);
            // The lambda returns the same prebuilt object, so every controller instance receives
            // this one cook service and its order lists.
            builder.Register(c => cookService).As<ICookScoreboardService>().SingleInstance();

            return builder.Build();
        }
    }
}

/*
 * Exposes order posting and removal over HTTP. A POST body is checked and handed to the cook
 * scoreboard service, which queues it and returns the created state. A DELETE passes an order id
 * on for removal. The service instance comes in through the constructor from the Autofac
 * container.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using NLog;
using LormeDor.ScoreboardWinService.Models;
using LormeDor.ScoreboardWinService.Services;

namespace LormeDor.ScoreboardWinService.Controllers
{
    public class ScoreboardController : ApiController
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly ICookScoreboardService _cookService;

        public ScoreboardController(ICookScoreboardService cookService)
        {
            _cookService = cookService;
        }

        /// <summary>
        /// Both actions are named Order and are told apart by HTTP verb. A null body or failed
        /// model binding ends the request with a 400 answer before anything is queued.
        /// </summary>
        [HttpPost]
        public RstrState Order(ScoreboardCookMessage msg)
        {
            if (msg == null)
            {
                var response = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Body is empty.");
                throw new HttpResponseException(response);
            }
            if (!ModelState.IsValid)
            {
                var response = Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
                throw new HttpResponseException(response);
            }
            Logger.Info($"Received request with message:{msg.Message} place:{msg.CookingPlace}");
            return _cookService.QueueMessage(msg.Message, msg.CookingPlace);
        }
        [HttpDelete]
        public void Order([FromUri]Guid id)
        {
            Logger.Info($"Received delete request with id:{id}");
            _cookService.DequeueMessage(id);
        }
    }
}

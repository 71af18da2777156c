/*
 * Web API exception filter that logs each action exception through NLog with the request URI and
 * HTTP method, then leaves the rest of the handling to the base attribute.
 */
using System.Net.Http;
using System.Web.Http.Filters;
using NLog;

namespace LormeDor.ScoreboardWinService.Filters
{
    public class ExceptionFilter : ExceptionFilterAttribute
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public override void OnException(HttpActionExecutedContext context)
        {
            if (context.Exception != null)
                Logger.Error(context.Exception, $@"Exception at uri: {context.Request.RequestUri}, method: {context.Request.Method}");

            base.OnException(context);
        }
    }
}

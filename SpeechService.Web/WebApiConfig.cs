using System.Web.Http;

namespace SpeechService.Web
{
    public static class WebApiConfig
    {
        /// <summary>
        /// Registers routes for Speech Service 's ASP.NET MVC Web API so the Web API can listen to incoming requests.
        /// </summary>
        /// <param name="config">current server configuration</param>
        public static void Register(HttpConfiguration config)
        {
            // Attribute routes are mapped first so controllers carrying route attributes are
            // matched before any of the convention routes below.
            config.MapHttpAttributeRoutes();

            // NOTE: Do not change order of routes.
            // Implicit controller name detection logic arranges controllers on
            // pattern root in alphanumeric order.
            // config/delivery/{controller} must come before config/{controller}
            _ = config.Routes.MapHttpRoute(
                name: "ConfigDeliveryApi",
                routeTemplate: "config/delivery/{controller}"
            );

            // This template matches any single segment, so a request like "health" reaches this
            // route before HealthApi and takes its controller name from the path.
            _ = config.Routes.MapHttpRoute(
                    name: "ConfigApi",
                    routeTemplate: "{controller}"
            );
            _ = config.Routes.MapHttpRoute(
                name: "ConfigTestApi",
                routeTemplate: "config/tests/{controller}"
            );
            _ = config.Routes.MapHttpRoute(
                    name: "ConfigControllersApi",
                    routeTemplate: "config/{controller}"
            );
            // A bare "{controller}" path is already taken by ConfigApi above, so this route only
            // gets requests that carry a second segment.
            _ = config.Routes.MapHttpRoute(
                    name: "DictationsApi",
                    routeTemplate: "{controller}/{id}",
                    // WORKAROUND: default value neccessary for signature difference between PUT and POST
                    defaults: new { id = RouteParameter.Optional }
            );
            // Any two-segment path, "testconfig" included, matches DictationsApi first, so this
            // route is only reached when that one is rejected.
            _ = config.Routes.MapHttpRoute(
                name: "TestApi",
                routeTemplate: "{controller}/testconfig",
                defaults: new { action = "Test" }
            );
            _ = config.Routes.MapHttpRoute(
                name: "HealthApi",
                routeTemplate: "health",
                defaults: new { action = "Health" }
            );
        }
    }
}

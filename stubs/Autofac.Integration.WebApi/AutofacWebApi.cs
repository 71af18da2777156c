// Stand-in for Autofac.WebApi2 (not served by NuGet here): only the members that ServerHost calls,
// registering controllers and filter injection in a container and resolving Web API's services
// from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using System.Web.Http.Filters;

namespace Autofac.Integration.WebApi
{
    public static class RegistrationExtensions
    {
        public static void RegisterApiControllers(this ContainerBuilder builder, params Assembly[] controllerAssemblies)
        {
            // Unlike Autofac.WebApi2, which marks these controllers InstancePerRequest, this keeps
            // Autofac's default of a new instance on each resolve.
            builder.RegisterAssemblyTypes(controllerAssemblies)
                .Where(t => typeof(IHttpController).IsAssignableFrom(t) && t.Name.EndsWith("Controller", StringComparison.Ordinal));
        }

        public static void RegisterWebApiFilterProvider(this ContainerBuilder builder, HttpConfiguration configuration)
        {
            configuration.Services.RemoveAll(typeof(IFilterProvider), p => p is ActionDescriptorFilterProvider);
            builder.Register(c => new AutofacWebApiFilterProvider(c.Resolve<ILifetimeScope>()))
                .As<IFilterProvider>()
                .SingleInstance();
        }
    }

    /// <summary>
    /// Gives the filters of ActionDescriptorFilterProvider with their properties injected.
    /// </summary>
    public class AutofacWebApiFilterProvider : IFilterProvider
    {
        private readonly ActionDescriptorFilterProvider _filterProvider = new ActionDescriptorFilterProvider();
        private readonly ILifetimeScope _scope;

        public AutofacWebApiFilterProvider(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public IEnumerable<FilterInfo> GetFilters(HttpConfiguration configuration, HttpActionDescriptor actionDescriptor)
        {
            var filters = _filterProvider.GetFilters(configuration, actionDescriptor).ToList();
            foreach (var filter in filters)
                _scope.InjectProperties(filter.Instance);
            return filters;
        }
    }

    public class AutofacWebApiDependencyResolver : IDependencyResolver
    {
        private readonly ILifetimeScope _scope;

        public AutofacWebApiDependencyResolver(ILifetimeScope container)
        {
            _scope = container;
        }

        public object GetService(Type serviceType)
        {
            return _scope.ResolveOptional(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return (IEnumerable<object>)_scope.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType));
        }

        public IDependencyScope BeginScope()
        {
            // Request scopes here are untagged, whereas Autofac.WebApi2 tags them so that
            // InstancePerRequest registrations can resolve.
            return new AutofacWebApiDependencyResolver(_scope.BeginLifetimeScope());
        }

        public void Dispose()
        {
            _scope.Dispose();
        }
    }
}

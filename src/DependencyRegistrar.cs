using System;
using Autofac;
using Autofac.Core;
using MelveVo.Plugin.Misc.ManoManoConnector.Data;
using MelveVo.Plugin.Misc.ManoManoConnector.Services;
using MelveVo.Plugin.Misc.ManoManoConnector.Domain;
using Nop.Core.Configuration;
using Nop.Core.Data;
using MelveVo.Plugin.Misc.ManoManoConnector.Logger;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Misc.ManoManoConnector
{
    /// <summary>
    /// Dependency registrar
    /// </summary>
    public class DependencyRegistrar : IDependencyRegistrar
    {
        private const string ManoManoConnectorContext = "nop_object_context_melvevo_manomanoconnector";

        /// <summary>
        /// Register services and interfaces
        /// </summary>
        /// <param name="builder">Container builder</param>
        /// <param name="typeFinder">Type finder</param>
        /// <param name="config">Config</param>
        public void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            //register custom services
            builder.RegisterType<ManoManoConnectorService>().As<IManoManoConnectorService>().InstancePerLifetimeScope();

            builder.RegisterType<ProductService>().As<ProductService>()
                .InstancePerLifetimeScope();

            //data context
            builder.RegisterPluginDataContext<ManoManoConnectorObjectContext>(ManoManoConnectorContext);

            //override required repository with our custom context
            builder.RegisterType<EfRepository<ManoManoShipment>>().As<IRepository<ManoManoShipment>>()
                .WithParameter(ResolvedParameter.ForNamed<IDbContext>(ManoManoConnectorContext))
                .InstancePerLifetimeScope();

            // Plugin logger
            builder.RegisterType<TestDataPlugin>().As<TestDataPlugin>().SingleInstance();

        }

        /// <summary>
        /// Order of this dependency registrar implementation
        /// </summary>
        public int Order => 10;
    }
}

// Stand-in for nopCommerce 4.20's EF Core data layer (Nop.Data) and its registration helpers
// (Nop.Web.Framework.Infrastructure.Extensions); the store is kept in a SQLite database.
using System;
using System.Linq;
using Autofac;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Data;
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Data
{
    public interface IDbContext
    {
        DbSet<TEntity> Set<TEntity>() where TEntity : class;

        int SaveChanges();

        IQueryable<TEntity> EntityFromSql<TEntity>(string sql, params object[] parameters) where TEntity : class
        {
            return this.Set<TEntity>().FromSqlRaw(sql, parameters);
        }
    }

    /// <summary>
    /// Connection string of the store's database, given by the host
    /// </summary>
    public class DataSettings
    {
        public string DataConnectionString { get; set; }
    }

    /// <summary>
    /// The store's object context: maps every nopCommerce entity of this library
    /// </summary>
    public class NopObjectContext : DbContext, IDbContext
    {
        public NopObjectContext(DbContextOptions<NopObjectContext> options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (var type in typeof(BaseEntity).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseEntity))))
                modelBuilder.Entity(type);
            modelBuilder.Entity<Customer>().HasMany(c => c.CustomerRoles).WithMany();
            modelBuilder.Entity<Customer>().HasMany(c => c.Addresses).WithMany();
            base.OnModelCreating(modelBuilder);
        }
    }

    public partial class EfRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly IDbContext _context;

        public EfRepository(IDbContext context)
        {
            this._context = context;
        }

        public virtual IQueryable<TEntity> Table => this._context.Set<TEntity>();

        public virtual TEntity GetById(object id)
        {
            return this._context.Set<TEntity>().Find(id);
        }

        public virtual void Insert(TEntity entity)
        {
            this._context.Set<TEntity>().Add(entity ?? throw new ArgumentNullException(nameof(entity)));
            this._context.SaveChanges();
        }

        public virtual void Update(TEntity entity)
        {
            this._context.Set<TEntity>().Update(entity ?? throw new ArgumentNullException(nameof(entity)));
            this._context.SaveChanges();
        }

        public virtual void Delete(TEntity entity)
        {
            this._context.Set<TEntity>().Remove(entity ?? throw new ArgumentNullException(nameof(entity)));
            this._context.SaveChanges();
        }
    }
}

namespace Nop.Web.Framework.Infrastructure.Extensions
{
    public static class DataExtensions
    {
        /// <summary>
        /// Configures a context on the store's database with lazy loading (SQLite in this stand-in)
        /// </summary>
        public static void UseSqlServerWithLazyLoading(this DbContextOptionsBuilder optionsBuilder, IServiceCollection services)
        {
            var dataSettings = (DataSettings)services.First(s => s.ServiceType == typeof(DataSettings)).ImplementationInstance;
            optionsBuilder.UseLazyLoadingProxies().UseSqlite(dataSettings.DataConnectionString);
        }

        /// <summary>
        /// Registers a plug-in's object context under a name, for the repositories of its entities
        /// </summary>
        public static void RegisterPluginDataContext<TContext>(this ContainerBuilder builder, string contextName)
            where TContext : DbContext, IDbContext
        {
            builder.Register(c => (IDbContext)Activator.CreateInstance(typeof(TContext), c.Resolve<DbContextOptions<TContext>>()))
                .Named<IDbContext>(contextName).InstancePerLifetimeScope();
        }
    }
}

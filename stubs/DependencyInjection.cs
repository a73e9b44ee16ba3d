// Stand-in for the maker's Braroro.Elvovia.Libs.DependencyInjection (served by no registry),
// over Microsoft.Extensions.DependencyInjection: one container, shared by Resolve and the hosted services.
using System;
using System.IO;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    public interface IDependencyResolver
    {
        T Resolve<T>();
    }

    public abstract class DependencyFactoryBase : IDependencyResolver
    {
        private readonly object sync = new object();
        private ServiceProvider provider;

        protected DependencyFactoryBase()
        {
            this.Configuration.SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json", optional: true);

            // What the chassis provides to every service
            this.Services.AddSingleton<IConfiguration>(this.Configuration);
            this.Services.AddSingleton<IDependencyResolver>(this);
            this.Services.AddTransient<IMessageBroker>(sp => new FolderMessageBroker(this.Configuration["MessageBroker:Folder"]));
            this.Services.AddSingleton<IStatusMap>(sp => JsonStatusMap.Load(Path.Combine(AppContext.BaseDirectory, this.Configuration["StatusMap:File"])));
        }

        public ConfigurationManager Configuration { get; } = new ConfigurationManager();

        public IServiceCollection Services { get; } = new ServiceCollection();

        protected abstract void OnInitialize();

        public void RegisterType<TI, T>() where TI : class where T : class, TI => this.Services.AddSingleton<TI, T>();

        public T Resolve<T>()
        {
            lock (this.sync)
            {
                this.provider ??= this.Services.BuildServiceProvider();
            }

            return this.provider.GetRequiredService<T>();
        }
    }

    public abstract class DependencyFactoryBase<T> : DependencyFactoryBase where T : DependencyFactoryBase<T>, new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() =>
        {
            var factory = new T();
            factory.OnInitialize();
            return factory;
        });

        public static T Instance => instance.Value;
    }
}

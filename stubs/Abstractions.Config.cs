// Stand-in for the maker's Braroro.Elvovia.TC.Libs.Abstractions.Config (served by no registry):
// binds the [ConfigSection] section of the configuration to a config class.
using System;
using System.Reflection;
using Braroro.Elvovia.Libs.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigSectionAttribute : Attribute
    {
        public ConfigSectionAttribute(string name) => this.Name = name;

        public string Name { get; }
    }

    public static class ConfigExtensions
    {
        public static void RegisterConfig<TI, T>(this DependencyFactoryBase factory) where TI : class where T : class, TI, new()
            => factory.Services.AddSingleton<TI>(sp => sp.GetRequiredService<IConfiguration>()
                .GetSection(typeof(T).GetCustomAttribute<ConfigSectionAttribute>().Name).Get<T>() ?? new T());
    }
}

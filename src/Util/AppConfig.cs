using System;
using Microsoft.Extensions.Configuration;

namespace FirmwareUpgrade.Util
{
    /// <summary>
    /// Reads appsettings.json beside the program; keys are "Section:Key" paths.
    /// </summary>
    public static class AppConfig
    {
        private static readonly IConfigurationRoot Configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true)
            .Build();

        public static string GetValue(string key) => Configuration[key];
    }
}

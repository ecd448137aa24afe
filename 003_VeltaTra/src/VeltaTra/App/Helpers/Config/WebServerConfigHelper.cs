using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using VeltaTra.App.Extensions;
using VeltaTra.App.Models;

namespace VeltaTra.App.Helpers.Config
{
    /// <summary>
    /// Базовая конфигурация WebServerConfig
    /// </summary>
    internal static class WebServerConfigHelper
    {
        /// <summary>
        /// Имя файла с базовыми настройкми.
        /// Данный файл в настройках плагина не появится, будет использоваться дефолтная настройка.
        /// Если необходимо изменить настройки плагина, то нужно создать файл с именем web_server_config
        /// и написать необходимые настройки
        /// </summary>
        private const string BaseConfigFileName = "base.web_server_config.xml";

        /// <summary>
        /// Имя файла с настройками плагина.
        /// Если необходимо изменить настройки плагина, то нужно создать файл с именем web_server_config
        /// и написать необходимые настройки
        /// </summary>
        private const string PluginConfigFileName = "web_server_config.xml";

        /// <summary>
        /// Получить настройки конфигурации
        /// </summary>
        /// <returns></returns>
        public static WebServerConfig Load()
        {
            // Ищем файл с настройками плагина
            var path = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), PluginConfigFileName);

            // These defaults are used only when neither file exists. Ips and DemoIp are still
            // filled in before they are saved.
            var result = WebServerConfig.Default;

            if (File.Exists(path))
            {
                result = File.ReadAllText(path).FromXml<WebServerConfig>();

                // The addresses are always taken from the current machine, so an Ips list stored
                // in the file is replaced on every load.
                result.Ips = GetHostAddressList();

                // The file is saved so that the freshly detected addresses are stored on disk.
                Save(result);

                return result;
            }

            // Если нужного файла не нашлось, ищем базовый файл с настройками
            path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);
            if (File.Exists(path))
            {
                result = File.ReadAllText(path).FromXml<WebServerConfig>();
                result.Ips = GetHostAddressList();
                // DemoIp comes from the registry only when the configs-directory file is missing.
                // When that file exists, its own DemoIp is kept.
                result.DemoIp = PluginContext.Registry.ReadRegistryValue("demo_ip", string.Empty);

                Save(result);
                return result;
            }

            // On the default path, the same machine addresses and registry value are applied as on
            // the base-file path.
            result.Ips = GetHostAddressList();

            result.DemoIp = PluginContext.Registry.ReadRegistryValue("demo_ip", string.Empty);
            Save(result);

            return result;
        }

        /// <summary>
        /// Сохранить настройки конфигурации
        /// </summary>
        /// <returns></returns>
        private static void Save(WebServerConfig config)
        {
            var content = config.ToXml();
            // The result always goes to the configs directory, where the first branch of Load
            // reads it.
            File.WriteAllText(Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), PluginConfigFileName), content);
        }

        /// <summary>
        /// Методы для получения ip адресов сервера
        /// </summary>
        /// <returns></returns>
        private static string[] GetHostAddressList() =>
            Dns.GetHostEntry(Dns.GetHostName())
                .AddressList.Where(i => i.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                .Select(item => item.ToString()).ToArray();
    }
}

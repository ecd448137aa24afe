using System;
using System.IO;
using System.Reflection;
using VeltaTra.App.Extensions;
using VeltaTra.App.Models;

namespace VeltaTra.App.Helpers.Config
{
    /// <summary>
    /// Базовая конфигурация EvbeNorConfig
    /// </summary>
    public static class EvbeNorConfigHelper
    {
        /// <summary>
        /// Адрес рабочего сервера
        /// </summary>
        public const string ProdServer = "https://api.loyalty-service.example";

        /// <summary>
        /// Адрес тестового сервера
        /// </summary>
        private const string DevServer = "https://api.dev.loyalty-service.example";

        /// <summary>
        /// Имя файла с базовыми настройкми.
        /// Данный файл в настройках плагина не появится, будет использоваться дефолтная настройка.
        /// Если необходимо изменить настройки плагина, то нужно создать файл с именем bit_plugin_config
        /// и написать необходимые настройки
        /// </summary>
        private const string BaseConfigFileName = "base.bit_plugin_config.xml";

        /// <summary>
        /// Имя файла с настройками плагина.
        /// Если необходимо изменить настройки плагина, то нужно создать файл с именем bit_plugin_config
        /// и написать необходимые настройки
        /// </summary>
        private const string PluginConfigFileName = "bit_plugin_config.xml";

        /// <summary>
        /// Получить настройки конфигурации
        /// </summary>
        /// <returns></returns>
        public static EvbeNorConfig Load(string releaseType)
        {
            // Ищем файл с настройками плагина
            var path = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), PluginConfigFileName);

            // Defaults are used only when neither the configs-directory file nor the base file
            // next to the assembly exists.
            var result = EvbeNorConfig.Default;

            // A file in the configs directory takes priority over the base file shipped with the
            // assembly.
            if (File.Exists(path))
            {
                result = File.ReadAllText(path).FromXml<EvbeNorConfig>();

                // The server is always replaced from the release type, so a Server value stored in
                // the file is ignored. For example, "Dev" or "dev" selects the test server, and
                // any other value selects the production server.
                result.Server = GetServerFromReleaseType(releaseType);

                // The file is written back so that the recomputed server address is stored on
                // disk.
                Save(result);

                return result;
            }

            // Если нужного файла не нашлось, ищем базовый файл с настройками
            path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);
            // The base file is read only when the configs-directory file is missing. After saving,
            // later loads take the first branch.
            if (File.Exists(path))
            {
                result = File.ReadAllText(path).FromXml<EvbeNorConfig>();

                result.Server = GetServerFromReleaseType(releaseType);

                // The token comes from the registry only on this path and the default path. When
                // the configs-directory file exists, its own Token is kept.
                result.Token = PluginContext.Registry.ReadRegistryValue("token", string.Empty);

                Save(result);

                return result;
            }

            // If no file is found, the defaults get the same server and token as on the base-file
            // path.
            result.Server = GetServerFromReleaseType(releaseType);

            result.Token = PluginContext.Registry.ReadRegistryValue("token", string.Empty);

            Save(result);

            return result;
        }

        /// <summary>
        /// Сохранить настройки конфигурации
        /// </summary>
        /// <returns></returns>
        private static void Save(EvbeNorConfig config)
        {
            var content = config.ToXml();
            // This always writes to the configs directory and never to the base file next to the
            // assembly. An existing file is overwritten.
            File.WriteAllText(Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), PluginConfigFileName), content);
        }

        /// <summary>
        /// Получить путь на сервер из типа разработки
        /// </summary>
        /// <param name="releaseType"></param>
        /// <returns></returns>
        private static string GetServerFromReleaseType(string releaseType) => releaseType.Equals("dev", StringComparison.OrdinalIgnoreCase) ? DevServer : ProdServer;
    }
}

using System.IO;
using System.Reflection;
using VeltaTra.App.Extensions;
using VeltaTra.App.Models;

namespace VeltaTra.App.Helpers.Config
{
    /// <summary>
    /// Базовая конфигурация PluginConfig
    /// </summary>
    internal static class PluginConfigHelper
    {
        /// <summary>
        /// Имя файла с базовыми настройкми.
        /// Данный файл в настройках плагина не появится, будет использоваться дефолтная настройка.
        /// Если необходимо изменить настройки плагина, то нужно создать файл с именем plugin_config
        /// и написать необходимые настройки
        /// </summary>
        private const string BaseConfigFileName = "base.plugin_config.xml";

        /// <summary>
        /// Имя файла с настройками плагина.
        /// Если необходимо изменить настройки плагина, то нужно создать файл с именем plugin_config
        /// и написать необходимые настройки
        /// </summary>
        private const string PluginConfigFileName = "plugin_config.xml";

        /// <summary>
        /// Получить настройки конфигурации
        /// </summary>
        /// <returns></returns>
        public static PluginConfig Load()
        {
            // Ищем файл с настройками плагина
            var path = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), PluginConfigFileName);

            // If no file is found, these defaults are written to disk and returned.
            var result = PluginConfig.Default;

            if (File.Exists(path))
            {
                // This is the only branch that returns without saving, so the configs-directory
                // file stays exactly as it was written.
                return File.ReadAllText(path).FromXml<PluginConfig>();
            }

            // Если нужного файла не нашлось, ищем базовый файл с настройками
            path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);
            // This runs only when the configs-directory file is missing. Saving copies the base
            // settings there, so the next load reads that copy instead.
            if (File.Exists(path))
            {
                result = File.ReadAllText(path).FromXml<PluginConfig>();

                Save(result);

                return result;
            }

            Save(result);

            return result;
        }

        /// <summary>
        /// Сохранить настройки конфигурации
        /// </summary>
        /// <returns></returns>
        private static void Save(PluginConfig config)
        {
            var content = config.ToXml();

            // The result always goes to the configs directory, which is the location Load checks
            // first.
            File.WriteAllText(Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), PluginConfigFileName), content);
        }
    }

}

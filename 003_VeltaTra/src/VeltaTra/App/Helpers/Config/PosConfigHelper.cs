using System.IO;
using System.Reflection;
using VeltaTra.App.Extensions;
using VeltaTra.App.Models;

namespace VeltaTra.App.Helpers.Config
{
    /// <summary>
    /// Базовая конфигурация PosConfig
    /// </summary>
    internal static class PosConfigHelper
    {
        /// <summary>
        /// Имя файла с базовыми настройкми.
        /// Данный файл в настройках плагина не появится, будет использоваться дефолтная настройка.
        /// Если необходимо изменить настройки плагина, то нужно создать файл с именем pos_config
        /// и написать необходимые настройки
        /// </summary>
        private const string BaseConfigFileName = "base.pos_config.xml";

        /// <summary>
        /// Имя файла с настройками плагина.
        /// Если необходимо изменить настройки плагина, то нужно создать файл с именем pos_config
        /// и написать необходимые настройки
        /// </summary>
        private const string PluginConfigFileName = "pos_config.xml";

        /// <summary>
        /// Получить настройки конфигурации
        /// </summary>
        /// <returns></returns>
        public static PosConfig Load()
        {
            // Ищем файл с настройками плагина
            var path = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), PluginConfigFileName);

            // If neither file exists, these defaults are saved and returned.
            var result = PosConfig.Default;

            if (File.Exists(path))
            {
                // Unlike PluginConfigHelper, this branch saves after reading, so the file is
                // rewritten in the form ToXml produces.
                result = File.ReadAllText(path).FromXml<PosConfig>();
                Save(result);

                return result;
            }

            // Если нужного файла не нашлось, ищем базовый файл с настройками
            path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);
            // The base file next to the assembly is used only when the configs-directory file is
            // missing.
            if (File.Exists(path))
            {
                result = File.ReadAllText(path).FromXml<PosConfig>();
                Save(result);

                return result;
            }

            // Saving the defaults creates the configs-directory file, so later loads take the
            // first branch.
            Save(result);

            return result;
        }

        /// <summary>
        /// Сохранить настройки конфигурации
        /// </summary>
        /// <returns></returns>
        private static void Save(PosConfig config)
        {
            var content = config.ToXml();
            // This overwrites any existing pos_config.xml in the configs directory.
            File.WriteAllText(Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), PluginConfigFileName), content);
        }
    }
}

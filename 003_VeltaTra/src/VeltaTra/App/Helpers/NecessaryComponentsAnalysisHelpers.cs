using VeltaTra.App.Extensions;
using Serilog;

namespace VeltaTra.App.Helpers
{
    /// <summary>
    /// Проверка того, что нужно плагину на этом терминале
    /// </summary>
    public static class NecessaryComponentsAnalysisHelpers
    {
        /// <summary>
        /// Each missing component is logged as an error; the bonus payment type lookup logs its own.
        /// </summary>
        public static void RunAnalysis()
        {
            Log.Information("Анализ необходимых компонентов плагина.");

            PluginContext.Operations.GetBonusPaymentType();

            if (string.IsNullOrWhiteSpace(PluginContext.EvbeNorConfig.Token))
            {
                Log.Error("Не задан токен сервиса EvbeNor.");
            }

            if (string.IsNullOrWhiteSpace(PluginContext.PluginConfig.Key))
            {
                Log.Error("Не получен ключ плагина при подключении к сервису EvbeNor.");
            }
        }
    }
}

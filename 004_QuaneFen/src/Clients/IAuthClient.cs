using QuaneFen.Models;

namespace QuaneFen.Clients
{
    /// <summary>
    /// Клиент авторизации и проверки статуса Бит-Тач
    /// </summary>
    public interface IAuthClient
    {
        /// <summary>
        /// Авторизация в Бит Тач для обработки заказов в Бит Тач
        /// </summary>
        /// <param name="pluginIps">Список IP Плагина в слепой зоне iiko</param>
        /// <param name="pluginPort">Порт, на котором запущен сервер Плагина</param>
        /// <param name="pluginVersion">Версия плагина</param>
        /// <param name="isMainTerminal">Является ли текущий Терминалом по-умолчанию</param>
        ConnectResponse Connect(string[] pluginIps, int pluginPort, System.Version pluginVersion, bool isMainTerminal);

        /// <summary>
        /// Выполняет запрос на отключения от сервиса Голос Бит Тач
        /// </summary>
        /// <returns>Статус запроса</returns>
        bool Disconnect(System.Exception exception = null);
    }
}

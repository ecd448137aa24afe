using Awesome.Iiko.EvbeNor.Models;
using System;

namespace Awesome.Iiko.EvbeNor.Clients
{
    /// <summary>
    /// Client for connecting the plugin to the server and disconnecting from it.
    /// </summary>
    public interface IAuthClient
    {
        /// <summary>
        /// Соединение с сервером.
        /// </summary>
        /// <param name="pluginIps">Массив IP-адресов сервера плагина.</param>
        /// <param name="pluginPort">Целочисленный порт сервера в диапозоне от 0 до 65535</param>
        /// <param name="pluginVersion">Версия плагина</param>
        /// <returns>Объект с заполненными атрибутами полей из http-ответа.</returns>
        ConnectResponse Connect(string[] pluginIps, int pluginPort, Version pluginVersion);

        /// <summary>
        /// Отключение от сервера.
        /// </summary>
        bool Disconnect(Exception exception = null);
    }
}

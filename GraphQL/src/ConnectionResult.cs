/*
 * Holds the outcome of a connectivity check as a flag plus a user-facing message that names the
 * address.
 */
using System.Collections.Generic;
using System.Linq;

namespace GraphQL
{
    public class ConnectionResult
    {
        public ConnectionResult(string address, IEnumerable<string> errors)
        {
            // Connected only when the error sequence is empty; any error switches the message to a
            // list of the messages joined by comma and space.
            IsConnected = errors.Count() == 0;
            Message = IsConnected
                ? $"Соединение с {address} успешно устновлено"
                : "При обращении к " + address + " возникли следующие ошибки\n" + string.Join(", ", errors);
        }
        public ConnectionResult(string address, bool isConnected)
        {
            IsConnected = isConnected;
            Message = IsConnected
                ? $"Соединение с {address} успешно устновлено"
                : "Не удается соединиться с GraphQL сервисом " + address;
        }

        public bool IsConnected { get; private set; }

        public string Message { get; private set; }
    }
}

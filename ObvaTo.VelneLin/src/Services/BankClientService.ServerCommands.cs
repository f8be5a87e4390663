using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ObvaTo.VelneLin.Data;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Команды сервера: опрос, обработка приложением и отправка ответа
    /// </summary>
    public static partial class BankClientService
    {
        private static CancellationTokenSource _serverCommandsCancel;

        /// <summary>
        /// Обработчик команды сервера; его ответ отправляется на сервер
        /// </summary>
        public static Func<ServerCommandData, Task<string>> OnServerCommand { get; set; }

        /// <summary>
        /// Период опроса команд сервера
        /// </summary>
        private static readonly TimeSpan ServerCommandsInterval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Starts polling on the caller's context (the main thread in the app), so the handler may
        /// open pages.
        /// </summary>
        public static void StartWorkServerCommands()
        {
            StopWorkServerCommands();
            var cancel = _serverCommandsCancel = new CancellationTokenSource();
            _ = WorkServerCommandsAsync(cancel.Token);
        }

        public static void StopWorkServerCommands()
        {
            _serverCommandsCancel?.Cancel();
            _serverCommandsCancel = null;
        }

        private static async Task WorkServerCommandsAsync(CancellationToken cancel)
        {
            while (!cancel.IsCancellationRequested)
            {
                try
                {
                    if (Session.HasAuth && OnServerCommand != null)
                        await ProcessServerCommandsAsync(cancel);
                }
                catch (Exception)
                {
                    // A failed poll is retried on the next round.
                }

                try
                {
                    await Task.Delay(ServerCommandsInterval, cancel);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }

        private static async Task ProcessServerCommandsAsync(CancellationToken cancel)
        {
            var commands = await SendOperationAsync(ApiState.OperationCodeOfGetServerCommands, "execute", null);
            foreach (var item in commands.ObjectsDictionary)
            {
                if (cancel.IsCancellationRequested)
                    return;

                commands.ServerCommandData.TryGetValue(item.Key, out var commandData);
                var command = new ServerCommandData(item.Value, commandData);
                var response = await OnServerCommand(command) ?? string.Empty;
                await SendOperationAsync(ApiState.OperationCodeOfSetServerCommandResponse, "execute", new Dictionary<string, string>
                {
                    ["commandId"] = command.Id.ToString(),
                    ["response"] = response,
                });
            }
        }
    }
}

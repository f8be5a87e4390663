/*
 * Holds one server command: id, caption, message, type, the replies the client may send, and extra
 * string data. The dictionary constructor reads these from a flat string map and splits the
 * replies on '|'.
 */
using System;
using System.Collections.Generic;

namespace ObvaTo.VelneLin.Data
{
    /// <summary>
    /// Команда сервера
    /// </summary>
    public class ServerCommandData
    {
        public int Id;
        public string Caption;
        public string Message;
        public string TypeCommand;
        /// <summary>
        /// Возможные ответы клиента
        /// </summary>
        public List<string> Responses;

        /// <summary>
        /// Дополнительная информация
        /// </summary>
        public Dictionary<string, string> CommandData;

        /// <summary>
        /// Both collections start empty, so an instance built this way never has null Responses or
        /// CommandData.
        /// </summary>
        public ServerCommandData()
        {
            Responses = new List<string>();
            CommandData = new Dictionary<string, string>();
        }

        public ServerCommandData(Dictionary<string, string> data, Dictionary<string, string> initData) : this()
        {
            if (data == null)
                return;

            // All five keys must exist in data, because the indexer throws KeyNotFoundException
            // for a missing key; an Id that is not numeric becomes 0.
            Id = int.TryParse(data["Id"], out int res) ? res : 0;
            Caption = data["Caption"];
            Message = data["Message"];
            TypeCommand = data["TypeCommand"];
            // The initData reference itself is stored, replacing the empty dictionary, so a null
            // initData leaves CommandData null.
            CommandData = initData;

            var responses = data["Responses"];
            // For example, "OK|Cancel||" gives two replies, OK and Cancel, because empty pieces
            // are dropped.
            if (!string.IsNullOrWhiteSpace(responses))
                Responses.AddRange(responses.Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Константа подтверждение команды
        /// </summary>
        public const string OK = "OK";
        /// <summary>
        /// Константа отказа от команды
        /// </summary>
        public const string CANCEL = "Cancel";
    }
}

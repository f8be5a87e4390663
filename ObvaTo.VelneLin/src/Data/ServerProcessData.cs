/*
 * Parses a server process from JSON: caption, start and end dates (DateTime.MinValue when
 * missing), the current state, and the list of all states. Each state is built as a
 * ServerProcessStateData.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    public class ServerProcessData
    {
        public string Caption { get; }
        public DateTime DateStart { get; }
        public DateTime DateEnd { get; }

        public List<ServerProcessStateData> States { get; }
        public ServerProcessStateData СurrentState { get; }

        public ServerProcessData(JObject src)
        {
            // With a null source, Caption, States and СurrentState stay null and both dates keep
            // their default value.
            if (src == null)
                return;

            Caption = src.GetOrDefault("Caption", string.Empty);
            DateStart = src.GetOrDefault("DateStart", DateTime.MinValue);
            DateEnd = src.GetOrDefault("DateEnd", DateTime.MinValue);

            //Состояние
            СurrentState = new ServerProcessStateData(src.SelectObject("СurrentState"));

            //Список статусов
            States = new List<ServerProcessStateData>();
            var operArr = src.SelectObjects("States");
            foreach (var item in operArr)
            {
                States.Add(new ServerProcessStateData(item));
            }
        }
    }
}

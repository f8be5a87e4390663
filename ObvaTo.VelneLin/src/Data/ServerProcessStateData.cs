/*
 * Parses one process state from JSON: operation id, name, description, creation date, the numeric
 * state, and its attachments, each built as AttachmentData.
 */
using System;
using System.Collections.Generic;
using ObvaTo.VelneLin.Services;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    public class ServerProcessStateData
    {
        public int OperationId { get; }
        public string StateDescription { get; }
        public string StateName { get; }

        public DateTime CreateDate { get; }
        public List<AttachmentData> Attachments { get; }

        public RequestsStates State { get; }

        public ServerProcessStateData(JObject src)
        {
            // A null source leaves every property at its default, so Attachments is null here
            // rather than an empty list.
            if (src == null)
                return;

            OperationId = src.GetOrDefault("OperationId", 0);
            StateDescription = src.GetOrDefault("StateDescription", string.Empty);
            StateName = src.GetOrDefault("StateName", string.Empty);
            // The integer is cast straight to RequestsStates, so a missing key gives value 0 and
            // an unlisted code gives an unnamed enum value.
            State = (RequestsStates)src.GetOrDefault("State", 0);
            CreateDate = src.GetOrDefault("CreateDate", DateTime.MinValue);

            var attachments = src.SelectObjects("Attachments");

            Attachments = new List<AttachmentData>();
            foreach (var item in attachments)
            {
                Attachments.Add(new AttachmentData(item));
            }
        }
    }
}

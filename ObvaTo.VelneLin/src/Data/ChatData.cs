/*
 * Holds one chat message and offers three ways to build it: copying another message, parsing a
 * JSON object, or wrapping text typed locally.
 */
using System;

using Newtonsoft.Json.Linq;

using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class ChatData
    {
        public Guid Id { get; set; }
        public MessageStatus Status { get; set; }
        public bool IsBankMessage { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Text { get; set; }

        public ChatData()
        {
        }
        public ChatData(ChatData chatData)
        {
            if (chatData == null)
                return;

            Id = chatData.Id;
            Status = chatData.Status;
            IsBankMessage = chatData.IsBankMessage;
            CreatedAt = chatData.CreatedAt;
            Text = chatData.Text;
        }

        public ChatData(JObject src)
        {
            if (src == null)
                return;

            Id = src.GetOrDefault("Id", Guid.Empty);
            // A missing status falls back to Failed, and Text below is trimmed of surrounding
            // whitespace.
            Status = src.GetOrDefault("Status", MessageStatus.Failed);
            IsBankMessage = src.GetOrDefault("IsBankMessage", false);
            CreatedAt = src.GetOrDefault("CreatedAt", DateTime.MinValue);
            Text = src.GetOrDefault("Text", string.Empty).Trim();
        }

        /// <summary>
        /// A locally created message is marked as not from the bank and stamped with local time; Id
        /// stays Guid.Empty and Status keeps its default.
        /// </summary>
        public ChatData(string text)
        {
            IsBankMessage = false;
            CreatedAt = DateTime.Now;
            Text = text;
        }
    }
}

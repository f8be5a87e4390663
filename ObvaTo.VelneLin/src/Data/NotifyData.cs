/*
 * Maps one notification JSON object onto public fields, using a default for each key the object
 * lacks. The Photo link is passed through BankClientService.PrepareHttpLink before it is stored.
 */
using System;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class NotifyData
    {
        public DateTime Time;
        public int Id;
        public int State;
        public string Subject;
        public string PersonInfo;
        public string ReferenceId;
        public string Text;
        public string Photo;
        public string ShortText;

        public NotifyData() 
        {
        }

        public NotifyData(JObject src)
        {
            // A null source leaves every field at its CLR default, so the strings are null rather
            // than empty. PersonInfo and ReferenceId are never filled by this constructor.
            if (src == null)
                return;
            
            Time = src.GetOrDefault("DateTime", DateTime.MinValue);
            Id = src.GetOrDefault("Id", 0);
            Subject = src.GetOrDefault("Subject", string.Empty);
            State = src.GetOrDefault("State", 0);
            Photo = BankClientService.PrepareHttpLink(src.GetOrDefault("Photo", string.Empty));
            ShortText = src.GetOrDefault("ShortText", string.Empty);
            Text = src.GetOrDefault("Text", string.Empty);
        }
    }
}

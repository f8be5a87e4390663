/*
 * Maps two SQLite tables through sqlite-net attributes: push holds received messages with their
 * view and receipt flags, and setting holds name/value pairs.
 */
using System;
using SQLite;

namespace ObvaTo.VelneLin.Db
{
    [Table("push")]
    public class PushData
    {
        [PrimaryKey, AutoIncrement, Column("id")]
        public int Id { get; set; }

        [Column("time")]
        public DateTime Time { get; set; }

        [MaxLength(100), Column("subject")]
        public string Subject { get; set; }
        
        [MaxLength(512), Column("message")]
        public string Message { get; set; }
        
        [MaxLength(60), Column("deviceid")]
        public string DeviceId { get; set; }

        [Indexed, MaxLength(64), Column("idmessage")]
        public string IdMessage { get; set; }

        [Indexed, Column("needview")]
        public bool NeedView { get; set; }
        
        [Indexed, Column("needsendreceived")]
        public bool NeedSendReceived { get; set; }

        /// <summary>
        /// DbStorage sets this from the result of SendPushReceivedAsync. Rows with NeedSendReceived
        /// true and this false are the ones retried.
        /// </summary>
        [Indexed, Column("receivesended")]
        public bool ReceiveSended { get; set; }
    }

    [Table("setting")]
    public class SettingData
    {
        [PrimaryKey, AutoIncrement, Column("id")]
        public int Id { get; set; }

        /// <summary>
        /// Not unique in the schema; DbStorage reads and updates the first row with a given name.
        /// </summary>
        [MaxLength(100), Column("name")]
        public string Name { get; set; }

        [MaxLength(1024), Column("value")]
        public string Value { get; set; }
    }
}

/*
 * Keeps a local SQLite store of received push messages and name/value settings behind one lazily
 * created shared instance. Inserting a push can report its receipt to the server, and the result
 * is written back to the row. Rows still unreported are retried on every connectivity change.
 * Settings are read by name and inserted or updated by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using System.Linq;
using ObvaTo.VelneLin.Services;
using Xamarin.Essentials;

namespace ObvaTo.VelneLin.Db
{
    public class DbStorage
    {
        public readonly SQLiteAsyncConnection db;
        private static DbStorage _db;
        /// <summary>
        /// Table creation is waited on synchronously, so both tables exist before the instance is
        /// returned and queried.
        /// </summary>
        public DbStorage(string dbPath)
        {
            db = new SQLiteAsyncConnection(dbPath);
            db.CreateTableAsync<PushData>().Wait();
            db.CreateTableAsync<SettingData>().Wait();
        }

        public static DbStorage Database
        {
            get
            {
                // The first access creates the database file in the local application data folder
                // and subscribes the connectivity handler. _db is assigned only here, so the
                // handler is subscribed once.
                if (_db == null)
                {
                    _db = new DbStorage(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DbStorage.db3"));
                    Connectivity.ConnectivityChanged += OnInternetConnectionChanged;
                }
                return _db;
            }

        }

        /// <summary>
        /// Fires on any connectivity change; SendAllReceivedPushsAsync itself returns when there is
        /// no connection.
        /// </summary>
        private static void OnInternetConnectionChanged(object sender, ConnectivityChangedEventArgs e)
        {
            Database.SendAllReceivedPushsAsync();
        }

        /// <summary>
        /// Максимальное количество записей в таблице PushData
        /// </summary>
        public static int PushStorageRecordSize = 300;

        /// <summary>
        /// Получить записи для просмотра из базы данных асинхронно
        /// </summary>
        public Task<List<PushData>> GetAllPushAsync(int recordSize = 0)
        {
            // Returns only NeedView rows, newest Id first. A recordSize of 0 or less uses
            // PushStorageRecordSize, so GetAllPushAsync() yields at most 300 rows and
            // GetAllPushAsync(20) at most 20.
            return db.Table<PushData>().Where(x => x.NeedView).OrderByDescending(x => x.Id).Take(recordSize <= 0 ? PushStorageRecordSize : recordSize).ToListAsync();
        }

        /// <summary>
        /// async void: callers cannot await it, and any failure is swallowed by the catch.
        /// </summary>
        public async void InsertPush(string sIdMessage, string sTitle, string sMsg, bool needView, bool needSendReceived)
        {
            // Если сообщение не нужно сохранять в БД
            if (!needView && !needSendReceived)
                return;

            try
            {
                PushData pd = new PushData() { DeviceId = SettingService.DeviceID, Time = DateTime.Now, IdMessage = sIdMessage, Subject = sTitle, Message = sMsg, NeedView = needView, NeedSendReceived = needSendReceived, ReceiveSended = false };
                // sqlite-net fills the auto-increment Id on insert. The later UpdateAsync in
                // SendPushReceived needs that Id to find this row, which is why the insert comes
                // before the send.
                await db.InsertAsync(pd);
                if (needSendReceived)
                {
                    SendPushReceived(pd);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Send push signal that message received
        /// </summary>
        private async void SendPushReceived(PushData pd)
        {
            try
            {
                // Without a connection the row keeps ReceiveSended false, and
                // SendAllReceivedPushsAsync picks it up later.
                if (!BankClientService.HasInternetConnection)
                    return;

                bool bResult = await BankClientService.SendPushReceivedAsync(pd.DeviceId, pd.IdMessage, pd.Subject, pd.Message);

                // Only a receipt the server took marks the record as reported; otherwise it stays
                // pending for SendAllReceivedPushsAsync.
                pd.ReceiveSended = bResult;
                await db.UpdateAsync(pd);
            }
            catch (Exception)
            {
            }
        }

        public async void SendAllReceivedPushsAsync()
        {
            if (!BankClientService.HasInternetConnection)
                return;

            var pushList = await db.Table<PushData>().Where(x => !x.ReceiveSended && x.NeedSendReceived).ToListAsync();
            // Each send is started without being awaited, so the receipts for all pending rows run
            // concurrently.
            foreach (var pd in pushList)
                SendPushReceived(pd);
        }

        public async Task<string> GetSettingAsync(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return string.Empty;

            var setting = await db.Table<SettingData>().Where(x => x.Name == name).FirstOrDefaultAsync();
            if (setting == null)
                return string.Empty;

            return setting.Value;
        }

        public string GetSetting(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return string.Empty;

            // Blocks the caller until the async lookup finishes on a pool thread.
            return System.Threading.Tasks.Task.Run(async () => await GetSettingAsync(name)).Result;
        }

        public async Task SetSettingAsync(string name, string value)
        {
            if (string.IsNullOrWhiteSpace(name))
                return;

            var setting = await db.Table<SettingData>().Where(x => x.Name == name).FirstOrDefaultAsync();
            if (setting == null)
            {
                setting = new SettingData { Name = name, Value = value };
                await db.InsertAsync(setting);
            }
            else
            {
                setting.Value = value;
                await db.UpdateAsync(setting);
            }
        }
    }
}

/*
 * Loads the device contacts that have phone numbers, normalises and filters their numbers, and
 * keeps the result in an in-memory cache shared by later calls. GetPhoneContacts returns the
 * cache, rebuilds it from two content queries (contacts, then phone rows), or starts only the
 * thumbnail download when the cached data lacks images. LoadImages copies thumbnails on a
 * background task into a ContactImages folder in the app cache, one file per contact id, and sets
 * the paths on the cached objects. The returned list therefore gains image paths later.
 * ClearCachePhoneContacts forces the next call to query again.
 */
using Android.App;
using Android.Database;
using Android.Net;
using Android.Provider;
using ObvaTo.VelneLin.Services;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ObvaTo.FsBasicPersonalBank.Droid.ContactPhone
{
    /// <summary>
    /// Реализация работы с телефонной книжкой устройства для android
    /// </summary>
    public class ContactsService
    {
        #region Объекты синхронизации

        /// <summary>
        /// Guards the cache reference and the thumbnails flag during the cache check and in
        /// ClearCachePhoneContacts.
        /// </summary>
        private object _cacheContactsLock = new object();

        #endregion

        #region Закрытый контейнер для хранения информации о файлах
        /// <summary>
        /// Describes one cached image file: the contact id comes from the file name without
        /// extension, and the date from the file's creation time.
        /// </summary>
        private class ContactImageFileInfo
        {
            public string ContactId { get; }
            public DateTime FileChangedDate { get; }
            public string PathToFile { get; }

            public ContactImageFileInfo(string pathToFile, string contactId, DateTime fileChangedDate)
            {
                PathToFile = pathToFile;
                ContactId = contactId;
                FileChangedDate = fileChangedDate;
            }
        }

        #endregion

        #region Кэширование контактов

        /// <summary>
        /// Кэш информации о контактах
        /// </summary>
        private List<PhoneContactInternal> _cacheContactsData;

        /// <summary>
        /// Содержит true, если были загружены изображения контактов в кэш
        /// </summary>
        private bool ThumbnailsWasLoaded;

        /// <summary>
        /// Контейнер задачи и токена отмены(обертка) задачи загрузки изображений
        /// </summary>
        private KeyValuePair<Task, System.Threading.CancellationTokenSource> currentImageLoadTaskInfo;

        /// <summary>
        /// Очистить кэш с данными и изображениями контактов
        /// </summary>
        public void ClearCachePhoneContacts()
        {
            lock (_cacheContactsLock)
            {
                // The next GetPhoneContacts call rebuilds the list; a running image load is not
                // cancelled here.
                _cacheContactsData = null;
                ThumbnailsWasLoaded = false;
            }
        }

        #endregion

        #region Получение контактов

        /// <summary>
        /// Получить телефоны из телефонной книжки
        /// </summary>
        /// <returns></returns>
        public async Task<IReadOnlyCollection<PhoneContact>> GetPhoneContacts(bool needLoadThumbanailImages = false)
        {

            lock (_cacheContactsLock)
            {
                // The cache is returned unchanged when no images are requested or when they have
                // already been loaded.
                if (_cacheContactsData != null && (!needLoadThumbanailImages || ThumbnailsWasLoaded))
                {
                    // буфер есть, возвращаем буфер
                    return _cacheContactsData;
                }
            }

            // Проверка разрешения
            bool hasPermission = true;
            // A missing permission is requested once; a denied request yields an empty list and
            // leaves the cache untouched.
            if (await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.ContactsRead>() != Xamarin.Essentials.PermissionStatus.Granted)
            {
                hasPermission = false;
                if (await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.ContactsRead>() == Xamarin.Essentials.PermissionStatus.Granted)
                {
                    hasPermission = true;
                }
            }
            if (!hasPermission)
            {
                return new List<PhoneContactInternal>();
            }

            // Cached data without images: only the thumbnail download starts, and the cached list
            // is returned without waiting for it.
            if (_cacheContactsData != null && needLoadThumbanailImages && !ThumbnailsWasLoaded)
            {
                // проверяем выполняется ли задача загрузки изображений, если да, отменяем её
                if (currentImageLoadTaskInfo.Key != null && currentImageLoadTaskInfo.Key.Status != TaskStatus.RanToCompletion && currentImageLoadTaskInfo.Key.Status
                        != TaskStatus.Faulted && currentImageLoadTaskInfo.Key.Status != TaskStatus.Canceled)
                {
                    // A load that has not yet completed, faulted or been cancelled is cancelled
                    // before a new one starts.
                    currentImageLoadTaskInfo.Value.Cancel();
                }
                // нужно дозагрузить изображния
                var tokenSource = new System.Threading.CancellationTokenSource();
                // ToList makes a separate list, so LoadImages can remove items from it without
                // altering the cache; only contacts with a platform photo URI are passed.
                var loadImagesTask = LoadImages(_cacheContactsData.Where(cd => cd.PlatformImageUri != null).ToList(), tokenSource.Token);
                // The token source is disposed once the task completes, whatever its outcome.
                loadImagesTask.GetAwaiter().OnCompleted(() => tokenSource.Dispose());
                currentImageLoadTaskInfo = new KeyValuePair<Task, System.Threading.CancellationTokenSource>(loadImagesTask, tokenSource);
            }
            else
            {
                // Full rebuild: the cache is replaced by a new list that is filled below.
                _cacheContactsData = new List<PhoneContactInternal>();

                // Only contacts whose has_phone_number column equals 1 are read, with their id,
                // display name, photo URI and last-update timestamp.
                var contactsCursor = Application.Context.ApplicationContext.ContentResolver.Query(ContactsContract.Contacts.ContentUri,
                        new[] { ContactsContract.Contacts.InterfaceConsts.Id,
                                ContactsContract.Contacts.InterfaceConsts.DisplayName,
                                ContactsContract.ContactsColumns.PhotoUri,
                                ContactsContract.ContactsColumns.ContactLastUpdatedTimestamp}, "has_phone_number = ?", new[] { "1" }, null);

                var contactsIdDictionary = new Dictionary<string, PhoneContactInternal>(contactsCursor.Count);
                if (contactsCursor.Count > 0)
                {
                    while (contactsCursor.MoveToNext())
                    {
                        var id = contactsCursor.GetString(0);
                        // The timestamp column holds Unix milliseconds, converted to local time
                        // for comparison with image file dates in LoadImages.
                        var internalContact = new PhoneContactInternal
                        {
                            Id = contactsCursor.GetString(0),
                            Name = contactsCursor.GetString(1),
                            PlatformImageUri = contactsCursor.GetString(2),
                            ContactChangedDate = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(contactsCursor.GetString(3))).LocalDateTime
                        };
                        contactsIdDictionary.Add(id, internalContact);
                    }
                }
                contactsCursor.Close();

                var pnonesCursor = Application.Context.ApplicationContext.ContentResolver.Query(ContactsContract.CommonDataKinds.Phone.ContentUri,
                    new[] { ContactsContract.CommonDataKinds.Phone.InterfaceConsts.ContactId, ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Number },
                        null, null, null);
                // Removes every character except digits and plus signs.
                var regex = new Regex("[^0-9+]");
                var phonesDictionary = new Dictionary<string, List<string>>(pnonesCursor.Count);
                if (pnonesCursor.Count > 0)
                {
                    while (pnonesCursor.MoveToNext())
                    {
                        var contactId = pnonesCursor.GetString(0);
                        var phone = pnonesCursor.GetString(1);
                        if (phonesDictionary.ContainsKey(contactId))
                        {
                            // номер телефона с данным id существует
                            var phones = phonesDictionary[contactId];
                            var normalizedPhone = NormalizePhone(phone, regex);
                            // A number is kept only if it normalises to twelve characters starting
                            // with '+' or to eleven characters, and only if it is not already
                            // listed for this contact. Example: "8 912 345-67-89" becomes
                            // "+79123456789" and is kept, while "345-67-89" becomes "3456789" and
                            // is dropped.
                            if ((normalizedPhone.Length == 12 && normalizedPhone[0] == '+' || normalizedPhone.Length == 11) && !phones.Contains(normalizedPhone))
                            {
                                // определен  формат телефона, добавляем телефон в список
                                phones.Add(normalizedPhone);
                            }
                        }
                        else
                        {
                            // значение длах данного id отстутсвует( первое встречное значение)
                            var normalizedPhone = NormalizePhone(phone, regex);
                            // A contact gets an entry only when it has a number in an accepted
                            // format, so rejected numbers never create one.
                            if ((normalizedPhone.Length == 12 && normalizedPhone[0] == '+' || normalizedPhone.Length == 11))
                            {
                                phonesDictionary.Add(contactId, new List<string>(1) { normalizedPhone });
                            }
                        }
                    }
                }
                pnonesCursor.Close();

                // A number already given to an earlier contact, in the dictionary's enumeration
                // order, is taken away from later contacts.
                var setPhone = new HashSet<string>(contactsIdDictionary.Count);
                foreach (var contact in contactsIdDictionary)
                {
                    // заполняем телефоны 
                    if (phonesDictionary.ContainsKey(contact.Key))
                    {
                        var phones = phonesDictionary[contact.Key];
                        for (int i = 0; i < phones.Count; i++)
                        {
                            if (setPhone.Contains(phones[i]))
                            {
                                // Decrementing i keeps the loop on the element that shifted into
                                // the removed slot.
                                phones.Remove(phones[i]);
                                i--;
                            }
                        }
                        // Contacts left with no number of their own are not added to the cache.
                        if (phones.Count == 0)
                        {
                            continue;
                        }
                        foreach (var phone in phones)
                        {
                            setPhone.Add(phone);
                        }
                        contact.Value.PhoneNumbers = phones;
                        // добавление контакта  в буфер
                        _cacheContactsData.Add(contact.Value);
                    }
                }

                // The thumbnail load for the freshly built list follows the same cancel-then-start
                // steps as the cached branch.
                if (needLoadThumbanailImages)
                {
                    // проверяем выполняется ли задача загрузки изображений, если да, отменяем её
                    if (currentImageLoadTaskInfo.Key != null && currentImageLoadTaskInfo.Key.Status != TaskStatus.RanToCompletion && currentImageLoadTaskInfo.Key.Status
                            != TaskStatus.Faulted && currentImageLoadTaskInfo.Key.Status != TaskStatus.Canceled)
                    {
                        currentImageLoadTaskInfo.Value.Cancel();
                    }
                    var tokenSource = new System.Threading.CancellationTokenSource();
                    var loadImagesTask = LoadImages(_cacheContactsData.Where(cd => cd.PlatformImageUri != null).ToList(), tokenSource.Token);
                    loadImagesTask.GetAwaiter().OnCompleted(() => tokenSource.Dispose());
                    currentImageLoadTaskInfo = new KeyValuePair<Task, System.Threading.CancellationTokenSource>(loadImagesTask, tokenSource);
                }
            }

            // Returns before any image load that was started has finished.
            return _cacheContactsData;
        }

        /// <summary>
        /// Привести телефон к единому формату
        /// </summary>
        /// <param name="rawPhone">Не обработанный телефон</param>
        /// <param name="phoneRegex">Регуглярка для поиска</param>
        /// <returns></returns>
        private string NormalizePhone(string rawPhone, Regex phoneRegex)
        {
            // Example: "+7 912 345 67 89" is only stripped, to "+79123456789"; numbers of other
            // lengths or with another leading digit are likewise returned just stripped.
            var phone = phoneRegex.Replace(rawPhone, string.Empty);

            if (phone.Length == 11 && phone[0] == '8')
            {
                // привести к формату +7ХХХХХХХХХХ
                phone = "+7" + phone.Substring(1);
            }
            return phone;
        }

        /// <summary>
        /// Загрузить изображения 
        /// </summary>
        /// <param name="contactsForLoadImages">Контакты для загрузки изображений</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns></returns>
        private async Task LoadImages(IList<PhoneContactInternal> contactsForLoadImages, System.Threading.CancellationToken cancellationToken)
        {
            // The whole load runs on a thread-pool thread; a token that is already cancelled stops
            // it before it starts, and inside the body the token is checked after each written
            // file.
            await Task.Run(() =>
            {
                var contactImageDirectoryPath = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "ContactImages");
                if (!System.IO.Directory.Exists(contactImageDirectoryPath))
                    System.IO.Directory.CreateDirectory(contactImageDirectoryPath);

                var contactImageFilePathArray = System.IO.Directory.GetFiles(contactImageDirectoryPath);
                var cachedImagesInfos = new List<ContactImageFileInfo>();
                foreach (var path in contactImageFilePathArray)
                {
                    // Each existing file is matched to a contact by its name, and its creation
                    // time serves as the date the image was stored.
                    cachedImagesInfos.Add(new ContactImageFileInfo(path, System.IO.Path.GetFileNameWithoutExtension(path), System.IO.File.GetCreationTime(path)));
                }

                var loadedContacts = new HashSet<PhoneContactInternal>();
                // проверяем файлы в кэше изображений
                foreach (var contactImageInfo in cachedImagesInfos)
                {
                    var contactInfo = contactsForLoadImages.FirstOrDefault(cfli => cfli.Id == contactImageInfo.ContactId);
                    // Files whose name matches no contact in the list are deleted in the else
                    // branch.
                    if (contactInfo != null)
                    {
                        // если на момент загрузки, контакт был изменен,загружаем изображение поверх файла
                        if (contactInfo.ContactChangedDate > contactImageInfo.FileChangedDate)
                        {
                            // A contact changed after the file's creation time has its photo
                            // copied again to the same path; otherwise the existing file is reused
                            // as is.
                            System.IO.File.Delete(contactImageInfo.PathToFile);
                            using (var inputStream = Application.Context.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(contactInfo.PlatformImageUri)))
                            {
                                using (var outputFile = System.IO.File.Create(contactImageInfo.PathToFile))
                                {
                                    // Streams that support seeking are rewound before copying.
                                    if (inputStream.CanSeek)
                                        inputStream.Seek(0, System.IO.SeekOrigin.Begin);
                                    inputStream.CopyTo(outputFile);
                                }
                            }

                            // Cancellation is checked only after a file is fully written, so it
                            // never stops a copy midway.
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                        contactInfo.Image = contactImageInfo.PathToFile;
                        loadedContacts.Add(contactInfo);
                    }
                    else
                    {
                        // контакт не был определен среди загружаемых ранее, которых нет в кэше 
                        // удаляем файл с изображением
                        System.IO.File.Delete(contactImageInfo.PathToFile);
                    }
                }

                // удаляем из списка для установики изображений контакты, которые присутсвуют в кэше
                foreach (var contact in loadedContacts)
                {
                    // Removes the reused contacts from the local copy, so the loop below copies
                    // only contacts that have no file.
                    contactsForLoadImages.Remove(contact);
                }


                foreach (var contact in contactsForLoadImages)
                {
                    // New files are named by contact id with a .jpg extension, which the scan
                    // above maps back to the contact.
                    var pathToImage = System.IO.Path.Combine(contactImageDirectoryPath, contact.Id + ".jpg");
                    using (var inputStream = Application.Context.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(contact.PlatformImageUri)))
                    {
                        using (var outputFile = System.IO.File.Create(pathToImage))
                        {
                            if (inputStream.CanSeek)
                                inputStream.Seek(0, System.IO.SeekOrigin.Begin);
                            inputStream.CopyTo(outputFile);
                        }
                    }

                    // The path is set on the same object held in the cache, so callers already
                    // holding the list see it appear.
                    contact.Image = pathToImage;

                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Set only after every contact has been processed; a cancelled or failed run
                // leaves it false, so the next request for images starts a new load.
                ThumbnailsWasLoaded = true;
            }, cancellationToken);
        }

        #endregion

     
    }
}

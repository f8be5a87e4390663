using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Content.PM;
using Android.StandIn;
using ObvaTo.VelneLin.Services;
using Xunit;

namespace NorsaTec.Tests.Droid
{
    /// <summary>
    /// The phone's address book through PlatformService (ObvaTo.FsBasicPersonalBank.Droid's ContactPhoneService and ContactsService
    /// over the contacts provider of the device's data).
    /// </summary>
    [Collection("Device")]
    public class ContactsTests
    {
        [Fact]
        public async Task ContactPhones_ListEachNumberOnceInPlusSevenForm()
        {
            await DroidHost.StartAsync();
            // The set of granted permissions is shared on the device and other tests remove this
            // one, so it is added here first.
            Phone.GrantedPermissions.Add(Manifest.Permission.ReadContacts);

            var phones = PlatformService.GetContactPhones();

            // "8 (912) 345-67-89" and "+7 912 345-67-89" are one number, kept for the first contact.
            Assert.Equal(
                new[] { "Анна Смирнова +79123456789", "Борис Петров +79231112233", "Борис Петров +74951234567", "Такси 5555" },
                phones.Select(p => $"{p.Name} {p.Number}"));
        }

        [Fact]
        public async Task ContactPhones_WithoutPermission_AskForItAndListNothingYet()
        {
            var phone = await DroidHost.StartAsync();
            Phone.GrantedPermissions.Remove(Manifest.Permission.ReadContacts);

            // Without permission the call gives an empty list instead of waiting and raises the
            // dialog. After the grant, the next call gives the four numbers.
            Assert.Empty(PlatformService.GetContactPhones());

            (await phone.WaitForDialog(d => d.Kind == "permission")).Choose("Разрешить");
            // The choice is handled on the looper, so the test waits for the grant to take effect
            // before reading again.
            await phone.WaitUntil(() => Phone.CheckPermission(Manifest.Permission.ReadContacts) == Permission.Granted);
            Assert.Equal(4, PlatformService.GetContactPhones().Count);
        }

        [Fact]
        public async Task PhoneContacts_OnceAllowed_GroupNumbersAndKeepEachForItsFirstContact()
        {
            var phone = await DroidHost.StartAsync();
            Phone.GrantedPermissions.Remove(Manifest.Permission.ReadContacts);
            // The cache is cleared so that the call really goes to the provider and the permission
            // flow runs again.
            PlatformService.ClearCachePhoneContacts();

            // The load starts before the dialog is answered and stays pending until the user
            // chooses.
            var loading = PlatformService.GetPhoneContacts();
            (await phone.WaitForDialog(d => d.Kind == "permission")).Choose("Разрешить");
            var contacts = await loading;

            // Вера's only number is Анна's, Такси's is too short, "Без номера" has none.
            Assert.Equal(
                new[] { "Анна Смирнова: +79123456789", "Борис Петров: +79231112233, +74951234567" },
                contacts.Select(c => $"{c.Name}: {string.Join(", ", c.PhoneNumbers)}"));
        }

        [Fact]
        public async Task PhoneContacts_Denied_GiveNoContacts()
        {
            var phone = await DroidHost.StartAsync();
            Phone.GrantedPermissions.Remove(Manifest.Permission.ReadContacts);
            PlatformService.ClearCachePhoneContacts();

            var loading = PlatformService.GetPhoneContacts();
            (await phone.WaitForDialog(d => d.Kind == "permission")).Choose("Запретить");

            Assert.Empty(await loading);
        }
    }
}

/*
 * Wraps a phone contact for data binding, copying name and number from contact data and deriving
 * display forms of both. Only IsBankClient raises PropertyChanged; the other properties are plain
 * settable values whose changes are not announced.
 */
using System.ComponentModel;
using System;
using System.Drawing;

namespace ObvaTo.VelneLin.Services
{
    public class ContactPhoneViewModel : INotifyPropertyChanged
    {

        public string FormattedNumber
        {

            get
            {
                // A 12-character number is treated as "+7" followed by ten digits, e.g.
                // "+79161234567" becomes "+7 (916) 123-45-67".
                if (Number.Length == 12)
                {


                    return "+7 (" +
                                        Number.Substring(2, 3) + ") " +
                                        Number.Substring(5, 3) + "-" +
                                        Number.Substring(8, 2) + "-" +
                                        Number.Substring(10, 2);
                }



                // Any other length is shown exactly as stored.
                return this.Number;


            }


        }

        public string Number { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// First space-separated word of Name, e.g. "Jane Doe" gives "Jane".
        /// </summary>
        public string OnlyName => Name.Split(new char[] { ' ' })[0];
        public string ShortName => Name[0].ToString();

        private bool _isBankClient;
        public bool IsBankClient
        {
            get => _isBankClient;
            set
            {
                // Only an actual change raises the event, so assigning the current value is
                // silent.
                if (value != _isBankClient)
                {
                    _isBankClient = value;
                    OnPropertyChanged("IsBankClient");
                }
            }
        }

        public PhoneContact PhoneContact { get; set; }

        public Color Color { get; set; }

        public ContactPhoneViewModel(ContactPhoneData contactData)
        {
            Name = contactData.Name;
            Number = contactData.Number;
            // False equals the field's default, so this assignment raises no event.
            IsBankClient = false;
        }

        public ContactPhoneViewModel()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propName)
        {
            try
            {
                // Any exception thrown by a subscriber is caught and discarded here.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
            }
            catch (Exception)
            {


            }

        }
    }
}

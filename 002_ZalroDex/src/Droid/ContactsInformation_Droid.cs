/*
 * Runs a query of Android's e-mail data table on a thread-pool task and reads the display name,
 * address and photo URI of each row into a DeviceContact. Rows with a null or empty address are
 * skipped. A contact with two addresses gives two entries, and a null cursor gives an empty list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Provider;
using AndroidApp = Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(ZalroDex.Droid.ContactsInformation_Droid))]

namespace ZalroDex.Droid
{
    /// <summary>
    /// The phone's contacts that have an e-mail address, one entry per address.
    /// </summary>
    public class ContactsInformation_Droid : IContactsInformation
    {
        public Task<List<DeviceContact>> GetContacts()
        {
            return Task.Run(() =>
            {
                var contacts = new List<DeviceContact>();
                // The lookups below depend on this order: index 0 is the name, 1 the address and 2
                // the photo URI.
                string[] projection = {
                    ContactsContract.Contacts.InterfaceConsts.DisplayName,
                    ContactsContract.CommonDataKinds.Email.Address,
                    ContactsContract.Contacts.InterfaceConsts.PhotoUri
                };
                // The query reads the e-mail table rather than the contacts table, so there is one
                // row per address. The null selection and sort order return every row in the
                // provider's order.
                using (var cursor = AndroidApp.Application.Context.ContentResolver.Query(ContactsContract.CommonDataKinds.Email.ContentUri, projection, null, null, null))
                {
                    if (cursor == null)
                        return contacts;
                    while (cursor.MoveToNext())
                    {
                        string email = cursor.GetString(cursor.GetColumnIndex(projection[1]));
                        if (string.IsNullOrEmpty(email))
                            continue;
                        // Avatar holds the photo URI as a string and can be null when the contact
                        // has no photo.
                        contacts.Add(new DeviceContact
                        {
                            Name = cursor.GetString(cursor.GetColumnIndex(projection[0])),
                            Email = email,
                            Avatar = cursor.GetString(cursor.GetColumnIndex(projection[2]))
                        });
                    }
                }
                return contacts;
            });
        }
    }
}

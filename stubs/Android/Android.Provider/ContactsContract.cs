// Stands in for Android: android.provider.ContactsContract; the phone's contacts are <device>/contacts.json ([{"name","email","photo"}]).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Android.Provider
{
    public static class ContactsContract
    {
        public static class Contacts
        {
            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string DisplayName = "display_name";
                public const string PhotoUri = "photo_uri";
            }
        }

        public static class CommonDataKinds
        {
            public static class Email
            {
                public const string Address = "data1";
                public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.contacts/data/emails");

                static readonly string[] columns = { Contacts.InterfaceConsts.Id, Contacts.InterfaceConsts.DisplayName, Address, Contacts.InterfaceConsts.PhotoUri };

                // One row per e-mail entry of the phone's contact list.
                internal static (string[], IEnumerable<Dictionary<string, object>>) Rows()
                {
                    var rows = new List<Dictionary<string, object>>();
                    string file = Path.Combine(Android.Device.Root, "contacts.json");
                    // Every JSON entry gives one row, even without an e-mail, whose address is
                    // then null; Android's e-mail table only has rows for stored addresses, and
                    // ids here are positions from 1.
                    if (File.Exists(file))
                        foreach (JsonElement c in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateArray())
                            rows.Add(new Dictionary<string, object>
                            {
                                [Contacts.InterfaceConsts.Id] = (long)rows.Count + 1,
                                [Contacts.InterfaceConsts.DisplayName] = Text(c, "name"),
                                [Address] = Text(c, "email"),
                                [Contacts.InterfaceConsts.PhotoUri] = Text(c, "photo"),
                            });
                    return (columns, rows);
                }

                static string Text(JsonElement e, string name) => e.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
            }
        }
    }
}

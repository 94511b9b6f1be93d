/*
 * Keeps the user's tickets in an in-memory list mirrored to Xamarin.Essentials Preferences as one
 * string under the key UserTickets, in a shared container named from the package name. The
 * constructor loads that string once. AddItemAsync and RemoveItemAsync change the list and then
 * rewrite the whole string. UpdateItemAsync is a remove followed by an add, so an updated ticket
 * moves to the end. ListExtensions converts between the list and that string, and StreamExtensions
 * copies streams into byte arrays.
 */
#region USING_DIRECTIVES

using NormeDor.Models;
using NormeDor.Services.Interfaces;
using SkiaSharp;
using Xamarin.Essentials;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;


#endregion


namespace NormeDor.Services
{
    public class StoreTicket : IStore<TTicket>
    {
        #region CLASS_VARIABLES

        private List<TTicket> tickets;
        private readonly string TICKETS = "UserTickets"; // Preferences for the app
        private readonly string sharedName = AppInfo.PackageName + ".ticket"; // risorse Preference => share based on package name (like an id)

        #endregion
        #region CONSTRUCTOR

        public StoreTicket()
        {
            tickets = new List<TTicket>();
            // On first run the key is created empty, because AddItemAsync and RemoveItemAsync
            // refuse to write when it is missing.
            if (!Preferences.ContainsKey(TICKETS, sharedName))
            {
                Preferences.Set(TICKETS, string.Empty, sharedName);
                return;
            }

            var preferenceString = Preferences.Get(TICKETS, string.Empty, sharedName);
            if (!string.IsNullOrWhiteSpace(preferenceString))
            {
                try
                {
                    // A null result from an unparseable string keeps the empty list instead of
                    // replacing it.
                    tickets = preferenceString.ToTicketList() ?? tickets;
                }
                catch
                {
                    /* ignore */
                }
            }
        }

        #endregion
        #region PUBLIC_INTERFACE

        public async Task<bool> AddItemAsync(TTicket item)
        {
            if (tickets == null)
            {
                return await Task.FromResult(false);
            }

            try
            {
                // The item enters the list before the key check, so a false result can still leave
                // it in memory.
                tickets.Add(item);

                if (!Preferences.ContainsKey(TICKETS, sharedName))
                {
                    // Sends a missing key to the catch below, which returns false.
                    throw new Exception();
                }

                var _listToString = tickets.ToListString();
                Preferences.Set(TICKETS, _listToString, sharedName);

                return await Task.FromResult(true);
            }
            catch
            {
                return await Task.FromResult(false);
            }
        }

        public async Task<bool> UpdateItemAsync(TTicket item)
        {
            if (tickets == null)
            {
                return await Task.FromResult(false);
            }

            try
            {
                // Matches by ID; when nothing matches, the update acts as a plain add.
                TTicket _oldItem = tickets.Find((x) => x.ID == item.ID);
                if (_oldItem == null)
                {
                    _oldItem = item;
                }
                else
                {
                    // This persists the list without the old ticket, and AddItemAsync then
                    // persists it again with the new one; the result of this call is not checked.
                    await RemoveItemAsync(_oldItem);
                    _oldItem = item;
                }

                return await Task.FromResult(await AddItemAsync(_oldItem));
            }
            catch
            {
                return await Task.FromResult(false);
            }
        }

        public async Task<bool> RemoveItemAsync(TTicket item)
        {
            if (!Preferences.ContainsKey(TICKETS, sharedName) || tickets == null)
            {
                return await Task.FromResult(false);
            }

            try
            {
                // FindIndex returns -1 when no ticket has this ID, and RemoveAt(-1) throws
                // ArgumentOutOfRangeException, which the catch turns into false. With duplicate
                // IDs only the first match is removed.
                var _index = tickets.FindIndex((x) => x.ID == item.ID);
                tickets.RemoveAt(_index);

                var _listToString = tickets.ToListString();
                Preferences.Set(TICKETS, _listToString, sharedName);

                return await Task.FromResult(true);
            }
            catch
            {
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Fills the caller's item from the stored ticket with the same ID instead of returning
        /// one; an unknown ID leaves item unchanged.
        /// </summary>
        public async Task GetItemAsync(TTicket item)
        {
            if (tickets == null || item == null)
            {
                // Awaiting a faulted task rethrows its exception, so a null item or null list ends
                // the call with an exception.
                await Task.FromException(new Exception());
            }

            var _oldItem = tickets.Find((x) => x.ID == item.ID);
            
            if (_oldItem != null)
            {
                // A ticket without a payload triggers a reload of the whole list from Preferences,
                // which replaces the in-memory list, followed by a second lookup.
                if (_oldItem.Payload == null)
                {
                    var _preferenceString = Preferences.Get(TICKETS, string.Empty, sharedName);
                    if (!string.IsNullOrWhiteSpace(_preferenceString))
                    {
                        tickets = _preferenceString.ToTicketList();
                    }

                    _oldItem = tickets.Find((x) => x.ID == item.ID);
                }

                // Copies the Payload reference, so the caller and the store share the same object.
                item.ID = _oldItem.ID;
                item.Payload = _oldItem.Payload;
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Returns the store's own list rather than a copy.
        /// </summary>
        public async Task<IEnumerable<TTicket>> GetItemsAsync(bool forceRefresh = false)
        {
            if (tickets == null)
            {
                return await Task.FromResult<List<TTicket>>(null);
            }

            return await Task.FromResult(tickets);
        }

        #endregion

    }

    
    #region LIST <=> STRING CONVERSION

    static class ListExtensions
    {
        // We should chose caracters that cannot appear in a string (we can use the Unit and Record separator
        internal static readonly char RS = '\u001E';
        internal static readonly char US = '\u001F';

        /// <summary>
        /// All or nothing: an empty or whitespace string gives null, and any malformed record
        /// discards every ticket and also gives null.
        /// </summary>
        internal static List<TTicket> ToTicketList(this string stringList)
        {
            if (string.IsNullOrWhiteSpace(stringList))
            {
                return null;
            }

            List<TTicket> _list = new List<TTicket>();

            try
            {
                string[] _records = stringList.Split(new[] { RS }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string _record in _records)
                {
                    // A record without a unit separator makes index 1 out of range. A non-numeric
                    // ID or bad Base64 also throws, and every such case lands in the catch.
                    string _strID = _record.Split(US)[0];
                    var _strPayload = _record.Split(US)[1];
                    var _imgBytes = Convert.FromBase64String(_strPayload);

                    _list.Add(new TTicket(Int32.Parse(_strID), new MemoryStream(_imgBytes)));
                }
            }
            catch
            {
                _list.Clear();
                _list = null;
            }

            return _list;
        }

        internal static string ToListString(this List<TTicket> list)
        {
            // A null or empty list gives an empty string, which ToTicketList reads back as null
            // and the constructor treats as no tickets.
            if (list == null || list.Count < 1)
            {
                return string.Empty;
            }

            string stringList = string.Empty;
            try
            {
                // Ticket 7 becomes "7", then U+001F, then the Base64 of its PNG bytes, then
                // U+001E.
                foreach (var item in list)
                {
                    // convert image to base64
                    
                    stringList += item.ID.ToString() + US.ToString() + Convert.ToBase64String(item.Payload.ToPngStream().StreamToBytes()) + RS.ToString();
                }
            }
            catch
            {
                // Rethrows unchanged, so the callers' catch blocks turn the failure into false.
                throw;
            }

            return stringList;
        }
    }

    #endregion

    #region IMG CONVERSION
    public static class StreamExtensions
    {
        /// <summary>
        /// Rewinds to position 0 before and after copying, so the stream can be read again; a
        /// stream that cannot seek throws on the Position setter.
        /// </summary>
        public static byte[] StreamToBytes(this Stream input)
        {
            input.Position = 0;

            try
            {
                byte[] buffer = new byte[1024];

                using (MemoryStream ms = new MemoryStream())
                {
                    int read = 0;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }

                    return ms.ToArray();
                }
            }
            finally
            {
                input.Position = 0;
            }
        }

        /// <summary>
        /// Read data from the input stream and return it as a byte array
        /// </summary>
        public static byte[] ReadFully(this Stream input)
        {
            // Unlike StreamToBytes, reads from the current position and leaves the stream at its
            // end.
            byte[] buffer = new byte[16 * 1024];
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
    #endregion
}

/*
 * Authenticates a user of a generic ISaxUser type against the web API, either with a username and
 * password or with a portal session ID, and saves the result through the IStore service from
 * DependencyService. The parameterless overloads first load the stored user. One returns that user
 * as is; the other repeats the portal check with the saved username, session ID and token. After a
 * successful server check, both login paths read a fresh store copy to choose between adding and
 * updating. Unregistering sends a delete request and then clears the saved token.
 */
using NormeDor.Models;
using NormeDor.Services.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NormeDor.Services
{
    static class Login
    {
        #region Login

        /// <summary>
        /// Makes no server call: it returns the user loaded into the fresh instance, or null when
        /// nothing stored makes it non-empty.
        /// </summary>
        internal static async Task<ISaxUser> ExecuteLogin<T>() where T : ISaxUser, new()
        {
            ISaxUser mySaxUser = new T();

            await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUser);

            if (mySaxUser.IsEmpty()) return null;

            return mySaxUser;
        }

        internal static async Task<ISaxUser> ExecuteLogin<T>(string username, string password, bool isTokenRequest = false) where T : ISaxUser, new()
        {
            // The username is checked before the password, so a caller leaving both blank sees
            // only the username message.
            if (string.IsNullOrWhiteSpace(username)) throw new Exception("Inserire l'Username");

            if (string.IsNullOrWhiteSpace(password)) throw new Exception("Inserire la Password");

            // T must also have a (string, string) constructor; the new() constraint does not
            // enforce this, so a missing one fails only at runtime in Activator.
            ISaxUser mySaxUser = (T)Activator.CreateInstance(typeof(T), username, password);

            //Getting info from server to check login
            TUserInfo myLoginInfo = await RESTClient.Instance.JsonRequestAsync_Optimized_OLD(isTokenRequest ? "post" : "get", Application.Current.Resources["url_webapi"].ToString() + "/normedor/login/", null, mySaxUser) as TUserInfo;

            // The as-cast gives null for any response that is not a TUserInfo, which falls to the
            // else branch and its generic retry message.
            if (myLoginInfo is TUserInfo)
            {
                mySaxUser.SetPropertyValue("Token", myLoginInfo.Token);
                mySaxUser.SetPropertyValue("Alias", myLoginInfo.Alias);
                mySaxUser.SetPropertyValue("PortalSessionID", myLoginInfo.PortalSessionID);

                //To optimize working on Android, we work on DB like: Add/Update/Delete
                ISaxUser myRetrivedSaxUser = new T();
                await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(myRetrivedSaxUser);

                // The empty instance exists only to test for a stored record: when IsEmpty is true
                // this is the first login and the user is added, otherwise it is updated.
                if (myRetrivedSaxUser.IsEmpty()) await DependencyService.Get<IStore<ISaxUser>>().AddItemAsync(mySaxUser);
                else await DependencyService.Get<IStore<ISaxUser>>().UpdateItemAsync(mySaxUser);

                return mySaxUser;
            }
            else throw new Exception("Impossibile autenticarsi al momento. Riprovare più tardi");
        }

        internal static async Task<ISaxUser> ExecuteLoginPortal<T>() where T : ISaxUser, new()
        {
            ISaxUser mySaxUser = new T();

            await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUser);

            // Without a stored username there is nothing to replay, so null is returned here
            // instead of letting the overload below throw.
            if (string.IsNullOrWhiteSpace(mySaxUser.Username)) return null;

            string myPortalSessionID = mySaxUser.GetPropertyValue<string>("PortalSessionID");

            // The stored token is handed through unchanged, because the portal check sets only the
            // alias and session ID from its response.
            mySaxUser = await ExecuteLoginPortal<T>(mySaxUser.Username, myPortalSessionID, mySaxUser.Token);

            return mySaxUser;
        }
               
        internal static async Task<ISaxUser> ExecuteLoginPortal<T>(string username, string portalSessionID, string aToken) where T : ISaxUser, new()
        {
            if (string.IsNullOrWhiteSpace(username)) throw new Exception("Inserire l'Username");

            if (string.IsNullOrWhiteSpace(portalSessionID)) throw new Exception("ID sessione mancante");

            // Uses an empty password, because this path proves identity by session ID.
            ISaxUser mySaxUser = (T)Activator.CreateInstance(typeof(T), username, string.Empty);

            mySaxUser.SetPropertyValue("PortalSessionID", portalSessionID);

            string myRole = string.Empty;
            // The role query value depends on the concrete type; any other ISaxUser type sends an
            // empty role.
            if (mySaxUser is SaxUserOP) myRole = "op";
            else if (mySaxUser is SaxUserPaz) myRole = "paz";

            try
            {
                //Getting info from server to check login
                TUserInfo myLoginInfo = await RESTClient.Instance.JsonRequestAsync_Optimized_OLD("get", Application.Current.Resources["url_webapi"].ToString() + "/normedor/checkportalsession/?username=" + mySaxUser.Username + "&role=" + myRole + "&portalsessionid=" + portalSessionID, null, null) as TUserInfo;

                if (myLoginInfo is TUserInfo)
                {
                    mySaxUser.SetPropertyValue("Token", aToken); 
                    mySaxUser.SetPropertyValue("Alias", myLoginInfo.Alias);
                    mySaxUser.SetPropertyValue("PortalSessionID", myLoginInfo.PortalSessionID);

                    //To optimize working on Android, we work on DB like: Add/Update/Delete
                    ISaxUser myRetrivedSaxUser = new T();
                    await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(myRetrivedSaxUser);

                    if (myRetrivedSaxUser.IsEmpty()) await DependencyService.Get<IStore<ISaxUser>>().AddItemAsync(mySaxUser);
                    else await DependencyService.Get<IStore<ISaxUser>>().UpdateItemAsync(mySaxUser);

                    return mySaxUser;
                }
                else throw new Exception("Impossibile autenticarsi al momento. Riprovare più tardi");
            }
            catch (RESTException e)
            {
                // Only a RESTException with this exact message becomes a PortalSessionException,
                // so callers can detect an expired session; every other one is rethrown.
                if (e.Message == "Sessione scaduta. Riprovare.") throw new PortalSessionException("Sessione scaduta. Effettuare nuovamente il login.");
                else throw e;
            }
        }

        internal static async Task ExecuteUnregisterTokenLogin(ISaxUser aSaxUser)
        {
            if (aSaxUser == null) throw new ArgumentNullException(nameof(aSaxUser));

            // A user with no password, for example after a portal login, sends its token in the
            // Password field instead.
            if (string.IsNullOrWhiteSpace(aSaxUser.Password)) aSaxUser.Password = aSaxUser.Token;

            await RESTClient.Instance.StringRequestAsync_OLD("delete", Application.Current.Resources["url_webapi"].ToString() + "/normedor/login/", null, aSaxUser);

            // The token is cleared only after the delete request returns; if that request throws,
            // the user object keeps its token.
            aSaxUser.SetPropertyValue("Token", string.Empty);

            // Unlike the login methods, this checks IsEmpty on the passed user itself, not on a
            // fresh read from the store.
            if (aSaxUser.IsEmpty()) await DependencyService.Get<IStore<ISaxUser>>().AddItemAsync(aSaxUser);
            else await DependencyService.Get<IStore<ISaxUser>>().UpdateItemAsync(aSaxUser);
        }
        #endregion
    }
}

/*
 * Keyword-indexed bag of settings whose values are stored as object and cast back on read. The
 * second constructor keeps the passed dictionary by reference, so SetOption also changes the
 * caller's dictionary. A null argument gets a fresh empty dictionary, so the field is never null.
 */
using System.Collections.Generic;

namespace NormeDor.Models
{
    public class Options
    {
        #region INSIDE CLASS TYPES

        public enum Keyword
        {
            NAVBAR_LOGO_SOURCE,
            CONTACT_ENABLE_PHONE_DISABLE_EMAIL,
            AGORA_CONFIG,
            HIDE_SHELL_FLYOUT_BUTTON_CLOSE,
            FILA_VIA_RENAME_TO,
            BUTTON_MENU_FONT_TAIL_TRUNC,
            SHOW_SHELL_SETTINGS,
            SHOW_SHELL_LISTMEDS,
            DISABLE_CHECK_EXPIRY,
            RESTCLIENT_HTTPS_IGNORE_ERRORS,
            RESTCLIENT_INSECURE,
            RESTCLIENT_SELF_SIGNED_CERT,
            INTERNAL_RESTSERVER_PATH,
            HOME_LINKS_INTO_EXTERNAL_BROWSER,
            PRE_TRIAGE_COVID19_INFODECRETOLEGGE_DESCR,
            PRE_TRIAGE_COVID19_INFODECRETOLEGGE_LINK,
            HOME_BUTTONS_SHOWHIDE,
            HOME_BUTTON_PRE_TRIAGE_COVID19_TEXT,
            HOME_BUTTON_CUSTOMER_ICON_SITE,
        }

        #endregion

        #region CLASS VARIABLES

        private readonly Dictionary<Keyword, object> options;

        #endregion

        #region CONSTRUCTORS

        public Options()
        {
            options = new Dictionary<Keyword, object>();
        }

        public Options(Dictionary<Keyword, object> options)
        {
            if (options != null)
            {
                this.options = options;
            }
            else
            {
                this.options = new Dictionary<Keyword, object>();
            }
        }

        #endregion

        #region PUBLIC_INTERFACE

        /// <summary>
        /// Adds the keyword or overwrites its value; a null value is stored like any other.
        /// </summary>
        public void SetOption(Keyword keyword, object value)
        {
            if (options.ContainsKey(keyword))
            {
                options[keyword] = value;
            }
            else
            {
                options.Add(keyword, value);
            }
        }

        /// <summary>
        /// A missing keyword returns default(T), that is null, false or 0. A present value is
        /// unboxed with an exact cast, so an int read as long throws InvalidCastException, and a
        /// stored null read as a value type throws NullReferenceException.
        /// </summary>
        public T GetOption<T>(Keyword keyword)
        {
            if (options.TryGetValue(keyword, out var _value))
            {
                return (T)_value;
            }
            else
            {
                return default(T);
            }
        }
        #endregion
    }
}

/*
 * Two lazily created singletons each own a CookieContainer and clear cookies in two places: in
 * that container for one base URI, and through a platform ICookiesManager obtained from
 * DependencyService. Each reads its base URI from the application resource "url_fennera_portal" on
 * first access to Instance. If that lookup fails, the URI stays null and clearing skips the
 * container step. Both classes read the same key, so their separate containers are cleared for the
 * same host.
 */
using System;
using System.Linq;
using System.Net;

using Xamarin.Forms;

using NormeDor.Services.Interfaces;

namespace NormeDor.Services
{
    /// <summary>
    /// Singleton class to manage cookies
    /// </summary>
    internal sealed class CookieManagerPortalOP
    {
        /// <summary>
        /// Construction waits until Instance is first read, so Application.Current and its
        /// resources must be ready by then; Lazy's default mode builds only one instance even under
        /// concurrent first access.
        /// </summary>
        private static readonly Lazy<CookieManagerPortalOP> lazy = new Lazy<CookieManagerPortalOP>(() => new CookieManagerPortalOP());

        private Uri portalBaseUri;

        internal CookieContainer CookieContainer { get; }

        internal static CookieManagerPortalOP Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        private CookieManagerPortalOP()
        {
            CookieContainer = new CookieContainer();

            try
            {
                // A missing key, a null Application.Current or a malformed URL all throw here and
                // fall into the catch below.
                portalBaseUri = new Uri((Application.Current.Resources["url_fennera_portal"]).ToString());
            }
            catch
            {
                portalBaseUri = null;
            }
        }

        /// <summary>
        /// Invalidate all cookies in the container
        /// </summary>
        internal void ClearAllCookie()
        {
            if (portalBaseUri != null)
            {
                // The property has no setter, so cookies are invalidated in place by flagging each
                // one expired; ToList copies the matches into a list so ForEach can run over them.
                CookieContainer.GetCookies(portalBaseUri).Cast<Cookie>().ToList().ForEach(cookie => cookie.Expired = true);
            }

            // This runs even when the URI is null. Wait blocks the caller until the platform task
            // ends, and a fault in that task is rethrown here wrapped in an AggregateException.
            DependencyService.Get<ICookiesManager>().ClearAllCookies().Wait();
        }
    }

    /// <summary>
    /// Singleton class to manage cookies
    /// </summary>
    internal sealed class CookieManagerPortalPaz
    {
        private static readonly Lazy<CookieManagerPortalPaz> lazy = new Lazy<CookieManagerPortalPaz>(() => new CookieManagerPortalPaz());

        private Uri portalBaseUri;

        internal CookieContainer CookieContainer { get; }

        internal static CookieManagerPortalPaz Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        private CookieManagerPortalPaz()
        {
            CookieContainer = new CookieContainer();

            try
            {
                // Same key as the other singleton, so both containers resolve cookies against the
                // same portal URI.
                portalBaseUri = new Uri((Application.Current.Resources["url_fennera_portal"]).ToString());
            }
            catch
            {
                portalBaseUri = null;
            }
        }

        /// <summary>
        /// Invalidate all cookies in the container
        /// </summary>
        internal void ClearAllCookie()
        {
            if (portalBaseUri != null)
            {
                CookieContainer.GetCookies(portalBaseUri).Cast<Cookie>().ToList().ForEach(cookie => cookie.Expired = true);
            }

            DependencyService.Get<ICookiesManager>().ClearAllCookies().Wait();
        }
    }
}

// Stand-in for the OIOSAML.NET library (not served by NuGet): the signed-in user's SAML identity
// and the SAML sessions that the session cookie names.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Web;
using dk.nita.saml20.config;
using dk.nita.saml20.Schema.Core;

namespace dk.nita.saml20.identity
{
    public class Saml20Identity : ClaimsIdentity, IEnumerable<SamlAttribute>
    {
        private readonly List<SamlAttribute> _attributes;

        public Saml20Identity(Saml20Assertion assertion, string sessionId)
            : base(new[] { new Claim(ClaimTypes.Name, assertion.Subject) }, "urn:oasis:names:tc:SAML:2.0")
        {
            _attributes = assertion.Attributes;
            AssertionId = assertion.Id;
            IdpId = assertion.Issuer;
            SessionId = sessionId;
        }

        public string AssertionId { get; }
        public string IdpId { get; }
        public string SessionId { get; }

        /// <summary>
        /// The identity of the SAML session that the request's session cookie names, or the one
        /// the sign-in handler has just made for this request; null when there is none.
        /// </summary>
        public static Saml20Identity Current
        {
            get
            {
                var context = HttpContext.Current;
                if (context == null) return null;
                if (context.Items[typeof(Saml20Identity)] is Saml20Identity identity) return identity;
                var cookie = context.Request.Cookies[ConfigurationInstance<FederationConfig>.GetConfig().SessionCookieName];
                return cookie == null ? null : session.SessionStore.Get(cookie.Value);
            }
        }

        public static bool IsInitialized()
        {
            return Current != null;
        }

        public IEnumerator<SamlAttribute> GetEnumerator() => _attributes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace dk.nita.saml20.session
{
    using dk.nita.saml20.identity;

    /// <summary>SAML sessions by id, kept in memory for the life of the site.</summary>
    public static class SessionStore
    {
        private static readonly ConcurrentDictionary<string, Saml20Identity> Sessions = new ConcurrentDictionary<string, Saml20Identity>();

        public static void Add(Saml20Identity identity) => Sessions[identity.SessionId] = identity;

        public static Saml20Identity Get(string sessionId)
        {
            Sessions.TryGetValue(sessionId, out var identity);
            return identity;
        }

        public static void Remove(string sessionId) => Sessions.TryRemove(sessionId, out _);

        public static void RemoveUser(string name)
        {
            foreach (var entry in Sessions.Where(s => s.Value.Name == name).ToList())
                Remove(entry.Key);
        }
    }
}

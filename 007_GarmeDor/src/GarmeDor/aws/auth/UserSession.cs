/*
 * Holds a signed-in user's identity, stored team, analytics consent, name, the three tokens and
 * two expiry times. The class is marked Serializable so an instance can be saved and restored as
 * one object.
 */
using System;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.auth {
    [Serializable]
    public class UserSession {
        public UserId userId { get; set; }
        public string storedTeamId { get; set; }
        public string email { get; set; }
        public ConsentState analyticsConsent { get; set; }
        public string givenName { get; set; }
        public string familyName { get; set; }
        public string idToken { get; set; }
        public string accessToken { get; set; }
        public string refreshToken { get; set; }
        /// <summary>
        /// Two separate expiry times are kept, so a caller can tell whether the tokens in hand have
        /// lapsed and, separately, whether refreshToken can still renew them.
        /// </summary>
        public DateTime expirationTime { get; set; }
        public DateTime refreshExpirationTime { get; set; }
    }
}

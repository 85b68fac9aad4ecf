// Stand-in for the Firebase Auth SDK: plain sign-in with accounts kept in memory.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Facebook.Unity;

namespace Firebase.Auth
{
    public class FirebaseUser
    {
        internal string password;

        internal FirebaseUser(string email, string password, bool verified)
        {
            Email = email;
            this.password = password;
            IsEmailVerified = verified;
            UserId = Guid.NewGuid().ToString("N").Substring(0, 28);
        }

        public string UserId { get; }
        public string Email { get; }
        public bool IsEmailVerified { get; }
    }

    public class Credential
    {
        internal string token;
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken)
        {
            return new Credential { token = accessToken };
        }
    }

    public class FirebaseAuth
    {
        static readonly FirebaseAuth defaultInstance = new FirebaseAuth();
        /// <summary>
        /// Accounts live only in this dictionary for the life of the process, so they are gone
        /// after a restart, unlike Firebase, whose accounts are kept by the service.
        /// </summary>
        readonly Dictionary<string, FirebaseUser> accounts = new Dictionary<string, FirebaseUser>(StringComparer.OrdinalIgnoreCase);

        public static FirebaseAuth DefaultInstance
        {
            get { return defaultInstance; }
        }

        public FirebaseUser CurrentUser { get; private set; }

        public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password)
        {
            return Run(() =>
            {
                // Only a missing email or password is rejected here, while Firebase also rejects a
                // malformed email address and a password shorter than six characters.
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                    throw new ArgumentException("An email address and a password are required.");
                if (accounts.ContainsKey(email))
                    throw new InvalidOperationException("The email address is already in use by another account.");
                return accounts[email] = new FirebaseUser(email, password, false);
            });
        }

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            return Run(() =>
            {
                if (email == null || !accounts.TryGetValue(email, out var user))
                    throw new InvalidOperationException("There is no user record corresponding to this identifier.");
                if (user.password == null || user.password != password)
                    throw new InvalidOperationException("The password is invalid.");
                return user;
            });
        }

        // A token given by the Facebook stand-in signs in as that account's email (created if new).
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            return Run(() =>
            {
                var email = FB.EmailOfToken(credential == null ? null : credential.token);
                if (email == null)
                    throw new InvalidOperationException("The supplied auth credential is malformed or has expired.");
                if (!accounts.TryGetValue(email, out var user))
                    accounts[email] = user = new FirebaseUser(email, null, true);
                return user;
            });
        }

        public void SignOut()
        {
            CurrentUser = null;
        }

        Task<FirebaseUser> Run(Func<FirebaseUser> signIn)
        {
            return MainThread.RunTask(() =>
            {
                lock (accounts)
                    return CurrentUser = signIn();
            }, FirebaseApp.ResponseDelay);
        }
    }
}

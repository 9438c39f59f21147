// Stand-in for Xamarin.Auth's OAuth2 sign-in (Facebook): no sign-in service here, so every login ends "not signed in".
using System;
using Xamarin.Auth;

namespace Xamarin.Auth
{
    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) => Account = account;
        public bool IsAuthenticated => Account != null;
        public Account Account { get; }
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message) => Message = message;
        public string Message { get; }
    }

    public abstract class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
#pragma warning disable CS0067 // part of the contract; this stand-in never fails, it answers "not signed in"
        public event EventHandler<AuthenticatorErrorEventArgs> Error;
#pragma warning restore CS0067

        internal void OnCancelled() => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
    }

    public class OAuth2Authenticator : Authenticator
    {
        // Nothing is asked of the sign-in service here, so the client id and scope are not kept.
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl)
        {
            if (authorizeUrl == null) throw new ArgumentNullException(nameof(authorizeUrl));
            if (redirectUrl == null) throw new ArgumentNullException(nameof(redirectUrl));
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        public void Login(Authenticator authenticator) => (authenticator ?? throw new ArgumentNullException(nameof(authenticator))).OnCancelled();
    }
}

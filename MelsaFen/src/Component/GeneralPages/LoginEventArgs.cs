/*
 * Carries the username, password and remember-me choice of a login attempt.
 */
using System;

namespace MelsaFen.Component.GeneralPages
{
    public class LoginEventArgs : EventArgs
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
    }
}

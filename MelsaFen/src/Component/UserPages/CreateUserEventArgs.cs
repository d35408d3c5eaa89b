/*
 * Immutable event data holding a username and two password entries, all set once by the
 * constructor; nothing here compares or checks the values.
 */
using System;
using MetroFramework.Forms;

namespace MelsaFen.Component.UserPages
{
    public class CreateUserEventArgs : EventArgs
    {
        public string Username { get; }
        public string Password { get; }

        public string Password2 { get; }

        public CreateUserEventArgs(
            string username, string pass, string pass2)
        {
            Username = username;
            Password = pass;
            Password2 = pass2;
        }
    }
}

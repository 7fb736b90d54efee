/*
 * Serializable containers for an authentication reply: a kind, an id token and a nested error
 * carrying a message, with public fields only and no logic.
 */
using System;
using Firebase.Auth;
using Firebase.Database;
using Firebase;
namespace ZALDELIA
{
    [Serializable]
    public class FBAuthResponse
    {
        public string kind;
        public string idToken;
        public FBAuthResponseError error;

        public FBAuthResponse()
        {
        }
    }

    [Serializable]
    public class FBAuthResponseError
    {
        public string message;

        public FBAuthResponseError()
        {
        }
    }
}

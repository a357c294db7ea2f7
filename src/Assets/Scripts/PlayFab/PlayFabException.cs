/*
 * Turns a PlayFab error into an exception whose message joins the error's details, so callers can
 * throw or log them in one form.
 */
namespace Assets.Scripts.PlayFab
{
    using System;
    using global::PlayFab;
    using global::PlayFab.ClientModels;

    public class PlayFabException : Exception
    {
        public PlayFabException()
        {
            
        }

        public PlayFabException(PlayFabError error)
            : base(error.HttpCode + " - " + error.HttpStatus + ": " + error.ErrorMessage)
        {
            
        }

        /// <summary>
        /// With a request type the message gains a bracketed prefix. For example, requestType
        /// "GetUserData" gives a message starting "[PlayFab:GetUserData] " followed by the HTTP
        /// code, status and error message.
        /// </summary>
        public PlayFabException(PlayFabError error, string requestType)
            : base("[PlayFab:" + requestType + "] " + error.HttpCode + " - " + error.HttpStatus + ": " +
                   error.ErrorMessage)
        {

        }

        /// <summary>
        /// A failed cloud script has no HTTP details, so this message is built from the script's
        /// error name, message and stack trace instead.
        /// </summary>
        public PlayFabException(ScriptExecutionError error, string requestType)
            : base("[PlayFab:" + requestType + "] " + error.Error + " - " +
                    error.Message + ": " + error.StackTrace)
        {

        }
    }
}

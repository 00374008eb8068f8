/*
 * Represents a login backed by a Facebook access token instead of a password. getAccountFromToken
 * asks the Graph endpoint for the user's profile, builds the account from the returned name, and
 * stores first name, last name and email. addToSessionNewParams later sends these with the token
 * when a session is created. The constructor derives the storage authentication header from the
 * username and the token prefixed with "facebook_".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using IxroVex.TormeraSessions;
using IxroVex.Utils;
using fastJSON;
using BelsaTra.Utils;

namespace IxroVex
{
    public class FacebookLoginAccount : TormeraLoginAccount
    {
        public string FbAuthToken { get; private set; } = String.Empty;

        private string fbFirstName = String.Empty;
        private string fbLastName = String.Empty;
        private string fbEmail = String.Empty;

        public FacebookLoginAccount(string userName, string token)
        {
            // Marks the account as not using a native username/password login.
            this.IsTormeraAccount = false;
            this.Username = userName;
            this.FbAuthToken = token;
            AuthenticationHeader4MozillaStorage = TormeraViewsSignature.createAuthHeader(Username, "facebook_" + token);
        }

        public override void addToSessionNewParams(Dictionary<string, object> parameters)
        {
            // Dictionary.Add throws if a key is already present, so the dictionary passed in must
            // not contain these keys.
            parameters.Add("auth_type", "facebook");
            parameters.Add("username", this.Username);
            parameters.Add("facebookAccesstoken", this.FbAuthToken);
            parameters.Add("firstName", fbFirstName);
            parameters.Add("lastName", fbLastName);
            parameters.Add("email", fbEmail);
        }

        /// <summary>
        /// Returns null when the profile lookup fails; no account is built from the token alone.
        /// </summary>
        public static FacebookLoginAccount getAccountFromToken(string token)
        {
            FacebookLoginAccount account = null;

            // get user data from graph 
            FacebookUserData userData = getFbDataFromToken(token);
            if (userData != null)
            {
                // create new account
                account = new FacebookLoginAccount(userData.name, token);

                // These fields exist only on accounts built here. The public constructor leaves
                // them empty, so sessions opened for accounts restored from configuration send
                // empty name and email values.
                account.fbFirstName = userData.first_name;
                account.fbLastName = userData.last_name;
                account.fbEmail = userData.email;
            }

            return account;
        }
        
        /// <summary>
        /// The whole response is read as UTF-8 and deserialized into FacebookUserData. Any
        /// exception, whether network, HTTP or parsing, is logged and turned into a null result.
        /// </summary>
        private static FacebookUserData getFbDataFromToken(string token)
        {
            try
            {
                // Create Get Request
                WebRequest request = WebRequest.Create("https://graph.facebook.com/me?fields=name,email,first_name,last_name&access_token=" + token) as HttpWebRequest;
                // Get Response Object
                using (WebResponse response = request.GetResponse())
                {
                    // Wrap Network Stream in Reader taking into account encoding
                    using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        return JSON.Instance.ToObject(sr.ReadToEnd(), typeof(FacebookUserData)) as FacebookUserData;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.PRIO_LOG_ERROR, "getFbUsernameFromToken ex=" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// the class object returned by the graph api
        /// </summary>
        public class FacebookUserData
        {
            /// <summary>
            /// The property names match the requested fields name, email, first_name and last_name.
            /// </summary>
            public string name { get; set; }

            public string email { get; set; }

            public string first_name { get; set; }

            public string last_name { get; set; }
            /// <summary>
            /// The parameterless constructor lets the deserializer create instances.
            /// </summary>
            public FacebookUserData()
            {
            }
        }
    }
}

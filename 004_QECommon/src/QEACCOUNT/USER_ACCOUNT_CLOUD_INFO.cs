/*
 * Holds three strings (an access token, an API key and a customer id), each behind a property with
 * a readonly getter and a plain setter.
 */
namespace QEACCOUNT
{
    public struct USER_ACCOUNT_CLOUD_INFO
    {
        private string access_token;

        public string AccessToken { readonly get => access_token; set => access_token = value; }

        private string api_key;

        public string APIKey { readonly get => api_key; set => api_key = value; }

        private string customer_id;

        public string CustomerId { readonly get => customer_id; set => customer_id = value; }

        /// <summary>
        /// Creating the struct with default(...) skips this constructor but still leaves all three
        /// fields null.
        /// </summary>
        public USER_ACCOUNT_CLOUD_INFO()
        {
            access_token = null;
            api_key = null;
            customer_id = null;
        }
    }
}

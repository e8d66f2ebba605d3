using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace TordaZo
{
    /// <summary>
    /// Posts MainWindow's form bodies to the provider's account API and reads its JSON answers.
    /// </summary>
    class ServerConnector
    {
        private String baseUrl = Environment.GetEnvironmentVariable("TORDAZO_API_URL") ?? "http://panel.provider.example/api/";

        public LoginResponse login(String postData)
        {
            return post<LoginResponse>("login", postData);
        }

        public RegisterResponse register(String postData)
        {
            return post<RegisterResponse>("register", postData);
        }

        public ForgotPasswordResponse submitForgotPassword(String postData)
        {
            return post<ForgotPasswordResponse>("forgotpassword", postData);
        }

        /// <summary>
        /// Returns null when the server can't be reached or its answer can't be read.
        /// </summary>
        private T post<T>(String path, String postData) where T : class
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    return JsonConvert.DeserializeObject<T>(client.UploadString(baseUrl + path, postData));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

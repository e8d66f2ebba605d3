using System;
using System.Runtime.Serialization;

namespace TordaZo
{
    /// <summary>
    /// What MainWindow keeps in remember.osl: the signed-in user and the settings.
    /// </summary>
    [DataContract]
    class Remember
    {
        [DataMember]
        public String username;
        [DataMember]
        public String password;
        [DataMember]
        public Boolean isLogin;
        [DataMember]
        public Boolean startup;
        [DataMember]
        public Boolean autoConnect;
        [DataMember]
        public String selectedServer;
    }
}

/*
 * Holds the network connection choice and turns it into an IWebProxy. The choice is a direct
 * connection, the system proxy, or a custom host and port with optional credentials. The proxy is
 * built on the first getWebProxy call and kept until UnSerializeAsString resets it. The settings
 * also round-trip through one string. Direct and system-proxy modes write the mode number alone. A
 * custom proxy writes the mode, then '#'-separated Base64 fields for host and port, and, when
 * authentication is on, user and password.
 */
using System;
using System.Text;
using System.Net;
using System.Xml.Serialization;
using System.Windows.Forms;

using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.NortaRio
{
    [CustomSerializable]
    public class ConnectionConfig:ICloneable
    {
        /// <summary>
        /// These numeric values are what SerializeAsString writes as the first field and what
        /// UnSerializeAsString parses back.
        /// </summary>
        public enum modeType { DIRECT_CONNECTION = 0, DEFAULT_PROXY = 1, CUSTOM_PROXY = 2 };

        /// <summary>
        /// The mode is stored as an Int32, and the mode property casts to and from modeType around
        /// it.
        /// </summary>
        [CustomSerializable]
        private Int32 _mode;
        public modeType mode 
        {
            get
            {
                return (modeType)_mode;
            }
            set
            {
                _mode = (Int32)value;
            }
        }

        [CustomSerializable]
        public String host;
        [CustomSerializable]
        public Int32 port;
        [CustomSerializable]
        public bool withAuth;
        [CustomSerializable]
        public String user;
        [CustomSerializable]
        public String password;

        public ConnectionConfig()
        {
            mode = modeType.DIRECT_CONNECTION;
        }

        public ConnectionConfig(modeType mode, String host, Int32 port):this(mode, host, port, null, null)
        {
        }
        /// <summary>
        /// Credentials count only when both user and password are non-null. For example, user "a"
        /// with a null password gives withAuth false and clears both fields.
        /// </summary>
        public ConnectionConfig(modeType mode, String host, Int32 port, String user, String password)
        {
            this.mode = mode;
            this.host = host;
            this.port = port;
            if (user == null || password == null)
            {
                this.withAuth = false;
                this.user = null;
                this.password = null;
            }
            else
            {
                this.withAuth = true;
                this.user = user;
                this.password = password;
            }
        }

        private IWebProxy cachedProxy = null;

        /// <summary>
        /// The proxy is cached after the first successful build. A direct connection or a failed
        /// custom build returns null, so those cases are rebuilt on every call.
        /// </summary>
        public IWebProxy getWebProxy()
        {
            if (cachedProxy == null)
            {
                cachedProxy = _getWebProxy();
            }
            return cachedProxy;
        }

        private IWebProxy _getWebProxy()
        {
            switch (mode)
            {
                case modeType.DIRECT_CONNECTION:
                    return null;
                case modeType.DEFAULT_PROXY:
                    return WebRequest.GetSystemWebProxy();
                case modeType.CUSTOM_PROXY:
                    try
                    {
                        Uri uriObj = new Uri("http://" + host + (port > 0 && port != 80 ? ":" + port.ToString() : "") + "/", UriKind.Absolute);
                        NetworkCredential myNetworkCredential = null;
                        if (withAuth)
                        {
                            myNetworkCredential = new NetworkCredential(user, password);

                        }
                        // The false argument means local addresses are not bypassed. Without
                        // authentication the credentials stay null.
                        return new WebProxy(uriObj, false, null, myNetworkCredential);
                    }
                    catch
                    {
                        return null;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Host and port are encoded as ASCII, and user and password as UTF-8, before Base64. For
        /// example, a custom proxy with host "h", port 3128 and no authentication writes "2#", then
        /// Base64 of "h", then "#", then Base64 of "3128".
        /// </summary>
        public string SerializeAsString()
        {
            Int32 modeValue = (Int32)mode;

            if (mode != modeType.CUSTOM_PROXY)
                return modeValue.ToString();

            StringBuilder SB = new StringBuilder();
            SB.Append(modeValue.ToString());SB.Append("#");
            SB.Append(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(host)));SB.Append("#");
            SB.Append(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(port.ToString())));
            if (withAuth)
            {
                SB.Append("#");
                SB.Append(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(user.ToString())));
                SB.Append("#");
                SB.Append(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password.ToString())));
            }
            return SB.ToString();
        }

        /// <summary>
        /// Any exception, such as invalid Base64 or a null data argument, is swallowed. Fields
        /// already assigned before the failure keep their new values.
        /// </summary>
        public void UnSerializeAsString(string data)
        {
            // The cache is cleared first, so the next getWebProxy call builds from the parsed
            // values.
            cachedProxy = null;
            try
            {
                String[] parameters = data.Split(new char[] { '#' });
                if (parameters.Length >= 1)
                {
                    Int32 modeValue;
                    // A non-numeric first field falls back to 0, DIRECT_CONNECTION. A number
                    // outside the enum is cast as is, fails the CUSTOM_PROXY check, and so changes
                    // only the mode.
                    if (!Int32.TryParse(parameters[0], out modeValue))
                    {
                        modeValue = 0;
                    }
                    mode = (modeType)modeValue;
                }
                if(mode != modeType.CUSTOM_PROXY)
                    return;

                String proxyHost = null;
                String httpport = null;
                Int32 translatedPort = 80;
                String proxyUser = null;
                String proxyPass = null;
                if (parameters.Length > 1 && !Utils.isEmpty(parameters[1]))
                {
                    proxyHost = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parameters[1]));
                }
                if (parameters.Length > 2 && !Utils.isEmpty(parameters[2]))
                {
                    httpport = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parameters[2]));
                }
                if (parameters.Length > 3 && !Utils.isEmpty(parameters[3]))
                {
                    proxyUser = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parameters[3]));
                }
                if (parameters.Length > 4 && !Utils.isEmpty(parameters[4]))
                {
                    proxyPass = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parameters[4]));
                }
                // A null or non-numeric port field makes TryParse fail, and the port becomes 80.
                if (!Int32.TryParse(httpport, out translatedPort))
                {
                    translatedPort = 80;
                }

                host = proxyHost;
                port = translatedPort;
                // Authentication turns on when either the user or the password is non-empty. The
                // missing one becomes an empty string, not null.
                if (!Utils.isEmpty(proxyUser) || !Utils.isEmpty(proxyPass))
                {
                    withAuth = true;
                    user = proxyUser == null ? "" : proxyUser;
                    password = proxyPass == null ? "" : proxyPass;
                }
                else
                {
                    withAuth = false;
                    user = password = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The settings are copied into a new instance, but cachedProxy is not, so the clone builds
        /// its own proxy.
        /// </summary>
        public object Clone()
        {
            return new ConnectionConfig { _mode = this._mode, 
                host = this.host, port=this.port, 
                user = this.user, password = this.password, withAuth = this.withAuth };
        }


        /// <summary>
        /// Only the mode is reset; host, port and credentials keep their values.
        /// </summary>
        public void SetDefaultValues()
        {
            mode = modeType.DIRECT_CONNECTION;
        }

        public void Fix()
        {
        }



    }
}

/*
 * Holds proxy settings and turns them into svn "--config-option servers:global:..." arguments.
 * SvnClient appends the result to every authenticated command sent to an http or https server
 * while EnableProxy is set.
 */
namespace JALMENIA.SourceControl.SVN
{
    using System;
    using System.Text;

    internal class ConfigInfo
    {
        private const string OPTION_SERVER = " --config-option servers:global:http-proxy-host=";
        private const string OPTION_PORT = " --config-option servers:global:http-proxy-port=";
        private const string OPTION_USER = " --config-option servers:global:http-proxy-username=";
        private const string OPTION_PWD = " --config-option servers:global:http-proxy-password=";
        private const string OPTION_EXCEPTIONS = " --config-option servers:global:http-proxy-exceptions=";
        /// <summary>
        /// This is the only field that can be changed after construction. When it is false,
        /// ToCmdLine returns an empty string whatever the other values are.
        /// </summary>
        public bool EnableProxy;
        public readonly string Server;
        public readonly string Port;
        public readonly string Username;
        public readonly string Password;
        public readonly string Exceptions;

        public ConfigInfo(bool enabledProxy, string server, string port, string user, string password, string exceptions)
        {
            this.EnableProxy = enabledProxy;
            this.Server = server;
            this.Port = port;
            this.Username = user;
            this.Password = password;
            this.Exceptions = exceptions;
        }

        /// <summary>
        /// The host is always written. Port, user name, password and exception list are added only
        /// when they are non-blank after trimming, so those four must not be null or Trim throws.
        /// Example: server "proxy", port "8080" and the rest blank give " --config-option
        /// servers:global:http-proxy-host="proxy" --config-option
        /// servers:global:http-proxy-port=8080".
        /// </summary>
        public string ToCmdLine()
        {
            if (!this.EnableProxy)
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder();
            builder.Append(OPTION_SERVER);
            // Host, user, password and exceptions go inside double quotes exactly as given, while
            // the port is written without quotes.
            builder.Append(string.Format("\"{0}\"", this.Server));
            if (!string.IsNullOrEmpty(this.Port.Trim()))
            {
                builder.Append(OPTION_PORT);
                builder.Append(this.Port);
            }
            if (!string.IsNullOrEmpty(this.Username.Trim()))
            {
                builder.Append(OPTION_USER);
                builder.Append(string.Format("\"{0}\"", this.Username));
            }
            if (!string.IsNullOrEmpty(this.Password.Trim()))
            {
                builder.Append(OPTION_PWD);
                builder.Append(string.Format("\"{0}\"", this.Password));
            }
            if (!string.IsNullOrEmpty(this.Exceptions.Trim()))
            {
                builder.Append(OPTION_EXCEPTIONS);
                builder.Append(string.Format("\"{0}\"", this.Exceptions));
            }
            return builder.ToString();
        }
    }
}

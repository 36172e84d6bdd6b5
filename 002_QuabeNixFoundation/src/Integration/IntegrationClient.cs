/*
 * Starts an external API server process once per concrete client type and exchanges line-based
 * commands with it. The static Servers map is shared by every instance of a type, and StartServer
 * creates or replaces that type's entry whenever it is missing or its process has exited. Run
 * formats a command, sends it on the process's standard input and blocks until a reply arrives.
 * Replies are Base64-encoded UTF-8 XML, either on standard output as a result or on standard error
 * as an error. Creating an ApiServer blocks until the first reply, which must carry a Version
 * attribute.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace QuabeNix.Foundation.Integration {
    /// <summary>
    /// Provides scaffolding for integrations.
    /// </summary>
    public abstract class IntegrationClient {
        /// <summary>
        /// Holds one server per concrete subclass type, shared by all instances of that type; every
        /// read and write here locks this dictionary.
        /// </summary>
        private static readonly Dictionary<Type, ApiServer> Servers = new Dictionary<Type, ApiServer>();

        public abstract string ServerFileName { get; }

        protected IntegrationClient(Version expectedVersion) {
            ClientVersion = expectedVersion;
        }

        public Version ClientVersion { get; private set; }

        /// <summary>
        /// StartServer treats a null result as no server started yet for this type.
        /// </summary>
        private ApiServer Server { get { lock (Servers) return Servers.GetValue(GetType()); } }

        /// <summary>
        /// Returns a value indicating whether the server file exists based on `ServerFileName` property.
        /// </summary>
        public bool ServerExists { get { return ServerFileName.IsNotEmpty() && File.Exists(ServerFileName); } }

        /// <summary>
        /// Returns the current server version.
        /// </summary>
        public Version ServerVersion {
            get {
                // Reading the version may start the process, so this getter can throw when the
                // server file is missing.
                StartServer();

                return Server.Version;
            }
        }

        /// <summary>
        /// Parameters are appended as URL-encoded key=value pairs separated by spaces, in
        /// dictionary order: "get" with {id: 5, mode: x} becomes "get id=5 mode=x"; null or empty
        /// parameters leave the command unchanged.
        /// </summary>
        protected XElement Run(string command, IDictionary<string, string> parameters = null) {
            if (parameters != null && parameters.IsNotEmpty()) {
                command = command + " " + parameters.Select(item => "{0}={1}".FormatWith(item.Key.UrlEncode(), item.Value.UrlEncode())).JoinWith(" ");
            }

            StartServer();

            var server = Server;

            // Locking the server keeps send and read together, so concurrent callers of the same
            // type cannot take each other's replies.
            lock (server) {
                server.SendCommand(command);

                return server.GetOutput();
            }
        }

        private void StartServer() {
            // The check and the creation share one lock so two threads cannot both start a
            // process; the nested lock in the Server getter re-enters on the same thread.
            lock (Servers) {
                // An exited process is replaced by a new one started from the same file and
                // version.
                if (Server != null && Server.HasExited == false)
                    return;

                Log.Current.Info("Starting Integration API Server {0} API Version {1}", ServerFileName, ClientVersion);

                if (!ServerExists)
                    throw new IntegrationServerNotFoundException(ServerFileName);

                // The constructor waits for the server's first reply, so the Servers lock stays
                // held during startup.
                Servers[GetType()] = new ApiServer(ServerFileName, ClientVersion);
            }
        }

        private class ApiServer {
            private string _error;
            private string _output;

            public ApiServer(string fileName, Version clientVersion) {
                var si = new ProcessStartInfo {
                    UseShellExecute = false,
                    FileName = fileName,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                si.EnvironmentVariables["integration-api-client-version"] = clientVersion.ToString();
                si.EnvironmentVariables["integration-api-client-encoding"] = "Base64";

                Server = Process.Start(si);
                Server.OutputDataReceived += Server_OutputDataReceived;
                Server.ErrorDataReceived += Server_ErrorDataReceived;
                // Each line arrives asynchronously into _output or _error; a newer line overwrites
                // one not yet read.
                Server.BeginOutputReadLine();
                Server.BeginErrorReadLine();

                // A reply without a parseable Version attribute makes the constructor throw with
                // the raw XML.
                var output = GetOutput();
                Version = output.GetAttribute("Version").MakeVersion();

                if (Version == null)
                    throw new IntegrationUnexpectedOutputException(output.ToString());
            }

            public bool HasExited { get { return Server.HasExited; } }

            private Process Server { get; set; }

            public Version Version { get; private set; }

            public XElement GetOutput() {
                // Polls every 100 ms, with no timeout, until either stream has a line or the
                // process exits.
                while (_output.IsEmpty() && _error.IsEmpty() && !Server.HasExited) { Thread.Sleep(100); }

                // Exit takes precedence, so a line that arrived just before exit is not returned.
                if (HasExited)
                    throw new IntegrationTerminatedException();

                // Standard output wins when both buffers hold data; both are cleared so the next
                // call waits for fresh lines.
                if (_output.IsNotEmpty()) {
                    var result = Parse(_output);

                    _output = _error = null;

                    return result;
                }

                // An error line is parsed as XML and raised as an ErrorException wrapping an Error
                // built from it.
                if (_error.IsNotEmpty()) {
                    var result = Parse(_error);

                    _output = _error = null;

                    if (result == null)
                        throw new IntegrationUnexpectedOutputException(_error);

                    throw new ErrorException(new Error(result));
                }

                throw new IntegrationUnexpectedOutputException("(no data)");
            }

            private static XElement Parse(string output) {
                // Each line is decoded Base64, then UTF-8, then XML; a null parse result throws
                // with the raw line.
                var result = output.Base64Decode().Utf8Decode().ToXElement();

                if (result == null)
                    throw new IntegrationUnexpectedOutputException(output);

                return result;
            }

            public void SendCommand(string command) {
                // Each command is written as one line.
                Server.StandardInput.WriteLine(command);
            }

            private void Server_ErrorDataReceived(object sender, DataReceivedEventArgs e) {
                _error = e.Data;
            }

            private void Server_OutputDataReceived(object sender, DataReceivedEventArgs e) {
                _output = e.Data;
            }
        }
    }
}

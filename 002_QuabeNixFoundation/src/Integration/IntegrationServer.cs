/*
 * Runs a line-based command loop over standard input, dispatching each line to a method of the
 * derived class marked with IntegrationCommandAttribute. The constructor collects those methods by
 * name, ignoring case, and keeps only those that return XElement and take either no parameters or
 * one CommandLineArguments. Run first writes an Integration element carrying the server version,
 * then reads lines until an empty one. Each result goes to standard output and each failure goes
 * as an error element to standard error. StartThread runs the same loop on a background thread,
 * which HasExited then watches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace QuabeNix.Foundation.Integration {
    /// <summary>
    /// Provides scaffolding for integrations.
    /// </summary>
    public abstract class IntegrationServer {
        private Thread _thread;

        protected IntegrationServer(Version serverVersion) {
            ServerVersion = serverVersion;
            // These values are read once here; Write checks Encoding again for every element it
            // sends.
            Encoding = Environment.GetEnvironmentVariable("integration-api-client-encoding").ToEnum(IntegrationEncoding.None);
            ClientVersion = Environment.GetEnvironmentVariable("integration-api-client-version").MakeVersion();

            // ToDictionary throws if two qualifying methods share a name ignoring case, such as
            // Status() and Status(CommandLineArguments), so the constructor would fail.
            CommandMethods = ReflectionExtensions.GetAllMethodsWithAttribute(GetType(), typeof(IntegrationCommandAttribute))
                .Where(item => item.ReturnType == typeof(XElement))
                .Where(IsValidMethodParameters)
                .ToDictionary(item => item.Name, StringComparer.OrdinalIgnoreCase);
        }

        protected internal Version ClientVersion { get; set; }

        private Dictionary<string, MethodInfo> CommandMethods { get; set; }

        internal IntegrationEncoding Encoding { get; set; }

        /// <summary>
        /// This reads _thread, which only StartThread sets, so calling Run directly and then
        /// checking HasExited fails.
        /// </summary>
        internal bool HasExited { get { return !_thread.IsAlive; } }

        protected Version ServerVersion { get; private set; }

        /// <summary>
        /// Accepts only the two shapes Run can invoke: no parameters, or a single
        /// CommandLineArguments.
        /// </summary>
        private static bool IsValidMethodParameters(MethodInfo method) {
            var parameters = method.GetParameters();

            if (parameters.Length == 0)
                return true;

            if (parameters.Length == 1 && parameters[0].ParameterType == typeof(CommandLineArguments))
                return true;

            return false;
        }

        protected virtual void PreRun() { }

        private static string ReadInput() {
            return Console.In.ReadLine().MakeString().Trim();
        }

        public void Run() {
            try {
                PreRun();

                WriteOut(new XElement("Integration", new XAttribute("Version", ServerVersion)));

                while (true) {
                    var input = ReadInput();

                    // A line that is empty after trimming ends the loop, and Run returns normally.
                    if (input.IsEmpty())
                        break;

                    // Splitting on single spaces leaves empty pieces for repeated spaces, and the
                    // filter drops them: "get  a b" gives command get with arguments a and b. The
                    // input is trimmed and not empty, so First always finds a piece.
                    var parts = input.Split(' ');
                    var commandParts = parts.Where(item => item.Trim().IsNotEmpty());
                    var commandName = commandParts.First();
                    var commandArguments = new CommandLineArguments(commandParts.Skip(1), true);

                    // An unknown name is reported on standard error, and the loop goes on to the
                    // next line.
                    if (CommandMethods.ContainsKey(commandName) == false) {
                        WriteError(new Error(new IntegrationUnknownCommandException(commandName)).ToXml());

                        continue;
                    }

                    try {
                        var method = CommandMethods[commandName];

                        if (method.GetParameters().Length == 0) {
                            WriteOut((XElement)method.Invoke(this, null));

                            continue;
                        }

                        WriteOut((XElement)method.Invoke(this, new object[] { commandArguments }));
                    } catch (Exception x) {
                        // Reflection wraps a command's own exception in TargetInvocationException,
                        // so unwrapping reports the real cause while the loop keeps serving later
                        // lines.
                        while (x is TargetInvocationException)
                            x = x.InnerException;

                        WriteError(new Error(x).ToXml());
                    }
                }
            } catch (Exception x) {
                // Failures outside a single command, such as in PreRun or while reading input, end
                // the loop.
                var error = new Error(x);

                Write(Console.Error, error.ToXml());
            }
        }

        internal void StartThread() {
            _thread = Threads.StartBackgroundThread(Run, GetType().Name);
        }

        private void Write(TextWriter writer, XElement element) {
            // Base64 mode serializes without formatting before encoding, while plain mode writes
            // indented XML that can span several lines. A null result is sent as a null element.
            if (Encoding == IntegrationEncoding.Base64) {
                writer.WriteLine((element ?? new XElement("null")).ToString(SaveOptions.DisableFormatting).Utf8Encode().Base64Encode());
            } else {
                writer.WriteLine((element ?? new XElement("null")).ToString());
            }

            // Flushing after each element lets the reader see every reply as soon as it is
            // written.
            writer.Flush();
        }

        private void WriteError(XElement element) {
            Write(Console.Error, element);
        }

        private void WriteOut(XElement element) {
            Write(Console.Out, element);
        }
    }
}

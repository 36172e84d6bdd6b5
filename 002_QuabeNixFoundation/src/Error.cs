/*
 * Holds an error's message, type name, stack trace, string data and a chain of inner errors in a
 * serializable form that can be built from an exception, from parts, or from XML. The exception
 * constructor unwraps ErrorException to reuse its stored Error and turns each inner exception into
 * a nested Error. ToXml writes each inner error as a child Error element, and the XML constructor
 * reads that child back the same way, so the chain round-trips. The Message setter keeps
 * MessageFirstLine in step with Message.
 */
namespace QuabeNix.Foundation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using JetBrains.Annotations;

    [ Serializable ]
    public class Error
    {
        #region Constructors

        /// <summary>
        /// Each public constructor chains here, so Data exists before anything fills it.
        /// </summary>
        private Error()
        {
            Data = new Dictionary< string, string >();
        }

        public Error(
            [ NotNull ] string message,
            Exception ex = null,
            string stackTrace = null)
            : this()
        {
            // When the message adds nothing to the exception's own message, this error becomes a
            // copy of the converted exception instead of wrapping it as an inner error. This
            // avoids two levels with the same text.
            if ((ex != null) && (message == ex.Message))
            {
                CopyFrom(new Error(ex));
                return;
            }

            Message = message;
            StackTrace = Types.MakeString(stackTrace);

            if (ex != null)
                InnerError = new Error(ex);
        }

        public Error(
            [ NotNull ] string message,
            string stackTrace,
			string type,
			[ NotNull ] IEnumerable<KeyValuePair<string, string>> data,
			Error innerError)
			: this()
        {
            Message = message;
            StackTrace = stackTrace;
            Type = type;

            if (data != null)
                Data = data.ToDictionary(item => item.Key, item => item.Value);

			InnerError = innerError;
		}

        public Error([ NotNull ] Exception ex)
            : this()
        {
            // An ErrorException already carries a full Error, so its fields are copied rather than
            // describing the wrapper exception.
            var error = ex as ErrorException;
            if (error != null)
            {
                CopyFrom(error.Error);
                return;
            }

            Message = ex.Message.Trim();
            Type = ex.GetType().FullName;

            StackTrace = ex.StackTrace;

            // A single Replace pass can leave doubled breaks: three CRLFs become two, so the loop
            // repeats until only single breaks remain.
            while (Message.Contains("\r\n\r\n"))
                Message = Message.Replace("\r\n\r\n", "\r\n");

            foreach (var key in ex.Data.Keys)
                Data[Types.MakeString(key)] = Types.MakeString(ex.Data[ key ]);

            if (ex.InnerException != null)
                InnerError = new Error(ex.InnerException);

            // This runs after ex.Data is copied, so the native code overwrites any "Error Code"
            // key taken from the exception data.
            var win32Exception = ex as Win32Exception;
            if (win32Exception != null)
                Data["Error Code"] = win32Exception.NativeErrorCode.ToString();
        }

        public Error([ NotNull ] XContainer element)
            : this()
        {
            Message = element.GetElementValue("Message");
			Type = element.GetElementValue("Type");
			StackTrace = element.GetElementValue("StackTrace");

            // A repeated Name attribute overwrites the earlier value.
            element.Elements("Data").ForEach(
                item => Data[ item.GetAttribute("Name") ] = item.Value);

            // Only the first child Error element is read as the inner error; recursion rebuilds
            // the rest of the chain.
            var error = element.Element("Error");
            if (error != null)
                InnerError = new Error(error);
        }

        #endregion

	    #region Properties

        public IDictionary< string, string > Data { get; private set; }

        [ NotNull ]
        public string FullStackTrace
        {
            get
            {
                // Walks the chain, outermost first, putting a separator before each inner level.
                // The loop ends at a missing or self-referencing inner error. It also stops after
                // 10 hops, so at most 11 levels are written.
                var buffer = new StringBuilder();

                var error = this;
            	int count = 0;
				do
				{
                    if (buffer.Length > 0)
                        buffer.Append("\r\n------- INNER ERROR -------\r\n");

                    buffer.Append(error.Message);
                    buffer.Append(Environment.NewLine);

					foreach (var entry in error.Data)
						buffer.Append("{0}: {1}\r\n".FormatWith(entry.Key, entry.Value));

					if (error.Type.IsNotEmpty())
					{
		    			buffer.Append(error.Type);
		    			buffer.Append(Environment.NewLine);
					}

                    buffer.Append(error.StackTrace);

					var innerError = error.InnerError;
					if (innerError == null || innerError == error)
						break;

                    error = innerError;
                    count++;
                }
				while (count != 10);
                return buffer.ToString();
            }
        }

        [ CanBeNull ]
        public Error InnerError { get; private set; }

        [ NotNull ]
        public string Message
        {
            get { return _message; }
            // Message must not be null, or IndexOf throws. The first line is trimmed only when a
            // line feed exists: "Disk full\r\nMore" cuts at index 10 to give "Disk full\r", which
            // trims to "Disk full".
            private set
            {
                _message = MessageFirstLine = value;

                int index = _message.IndexOf("\n");
                if (index > -1)
                    MessageFirstLine = _message.Substring(0, index).Trim();
            }
        }

        [ NotNull ]
        public string MessageFirstLine { get; private set; }

        public string StackTrace { get; private set; }

        [ CanBeNull ]
        public string Type { get; private set; }

        #endregion

		[ NotNull ]
        private string _message;

        /// <summary>
        /// InnerError is shared by reference with the source, not copied.
        /// </summary>
        private void CopyFrom([ NotNull ] Error source)
        {
            Message = source.Message;
            Type = source.Type;
            StackTrace = source.StackTrace;
            Data.ResetWith(source.Data);
            InnerError = source.InnerError;
        }

        [ CanBeNull ]
        public static Error Parse([ CanBeNull ] string text)
        {
            // Returns null unless the text yields an element named Error.
            var element = text.ToXElement();
            return ((element != null) && (element.Name == "Error")) ? new Error(element) : null;
        }

		public override string ToString()
		{
			return Message;
		}

        [ NotNull ]
        public XElement ToXml()
        {
            // The inner error's element is appended after the Data elements, in the shape the
            // XContainer constructor reads back.
            var element = new XElement("Error",
                new XElement("Message", Message),
                new XElement("Type", Type),
                new XElement("StackTrace", StackTrace),
                from item in Data select new XElement("Data", new XAttribute("Name", item.Key), item.Value));

            if (InnerError != null)
                element.Add(InnerError.ToXml());

            return element;
        }

        [ NotNull ]
        public string ToXmlString()
        {
            // DisableFormatting gives one line with no indentation.
            return ToXml().ToString(SaveOptions.DisableFormatting);
        }
    }
}

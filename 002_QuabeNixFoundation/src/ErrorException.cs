/*
 * Carries an Error through exception handling; the Error constructor taking an exception unwraps
 * it back to the stored Error.
 */
namespace QuabeNix.Foundation
{
	using System;
    using JetBrains.Annotations;

    [ Serializable ]
	public class ErrorException : Exception
	{
        public ErrorException([ NotNull ] Error error) : base(error.Message)
		{
            Error = error;
		}

        [ NotNull ]
        public Error Error { get; private set; }
    }
}

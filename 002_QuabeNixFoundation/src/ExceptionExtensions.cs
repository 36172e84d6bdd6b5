/*
 * Joins the message of an exception and of each inner exception, outermost first, with a newline
 * between consecutive messages.
 */
namespace QuabeNix.Foundation
{
    using System;
    using JetBrains.Annotations;

    public static class ExceptionExtensions
    {
        [ NotNull ]
        public static string GetAllMessages([ NotNull ] this Exception ex)
        {
            string message = ex.Message;

            while ((ex = ex.InnerException) != null)
                message += Environment.NewLine + ex.Message;

            return message;
        }
    }
}

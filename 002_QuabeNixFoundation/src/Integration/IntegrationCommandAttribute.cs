/*
 * Marks the methods that IntegrationServer collects and runs by name as text commands.
 */
using System;

namespace QuabeNix.Foundation.Integration {
    [AttributeUsage(AttributeTargets.Method)]
    public class IntegrationCommandAttribute : Attribute { }
}

/*
 * Defines an attribute that holds one display string, set only in its constructor and read through
 * AboutName. It can mark any target but is not inherited by subclasses.
 */
using System;
using System.Linq;

namespace C1.Util.Licensing
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class C1AboutNameAttribute : Attribute
    {
        private string _aboutName;

        public C1AboutNameAttribute(string aboutName)
        {
            this._aboutName = aboutName;
        }

        public string AboutName
        {
            get
            {
                return this._aboutName;
            }
        }
    }
}

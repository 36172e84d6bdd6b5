/*
 * Represents a deployment computer identified only by name, and reads and writes lists of them as
 * XML. Names compare, equal and hash case-insensitively in the current culture, so Import drops
 * entries that differ only in case. ToString adds a "Computer: " prefix that the string
 * constructor strips again, so a displayed target maps back to the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using QuabeNix.Foundation;
using File = System.IO.File;

namespace QuabeNix.QuaneVik {
	[Serializable]
	public sealed class Target : IComparable {
		public Target( String name ) {
			this.Name = name;
			// The pattern is unanchored and needs one whitespace character, so "computer: PC01"
			// keeps "PC01", while a name without the prefix stays whole.
			Match match = Regex.Match( this.Name, @"Computer:\s(.+)", RegexOptions.IgnoreCase );
			if( match.Success )
				this.Name = match.Groups[ 1 ].Value;
		}
		public Target( Target source ) {
			this.Name = source.Name;
		}
		public Target( XElement element ) {
			this.Name = element.Value;
		}

		public String Name { get; set; }

		public Int32 CompareTo( Object obj ) {
			var target = obj as Target;
			// A null or non-Target argument compares as equal (0) instead of throwing.
			return target == null
				? 0
				: String.Compare( this.Name, target.Name, true );
		}
		public override Boolean Equals( Object obj ) {
			return obj is Target && ( obj as Target ).Name.Equals( this.Name, StringComparison.CurrentCultureIgnoreCase );
		}
		public override Int32 GetHashCode() {
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode( this.Name );
		}

		public static IEnumerable<Target> Import( String fileName ) {
			return Import( File.ReadAllText( fileName ).ToXElement() );
		}
		public static IEnumerable<Target> Import( XElement xml ) {
			return xml.Elements( "Computer" )
				.Select( item => new Target( item ) )
				.Distinct();
		}
		public static void Save( IEnumerable<Target> targets, String fileName ) {
			Target.ToXml( targets ).Save( fileName );
		}

		public override String ToString() {
			return "Computer: {0}".FormatWith( this.Name );
		}
		public static XElement ToXml( IEnumerable<Target> targets ) {
			// Version and ProductCode are written as attributes, but Import reads only the
			// Computer elements.
			return new XElement( "Targets",
				new XAttribute( "Version", AppInfo.Executing.Version ),
				new XAttribute( "ProductCode", AppInfo.Executing.ProductCode ),
				targets.Select( item => item.ToXml() )
			);
		}
		public XElement ToXml() {
			return new XElement( "Computer", this.Name );
		}
	}
}

/*
 * Checks XML elements against a fixed set of XSD schemas supplied as XElements. The constructor
 * loads the primary schema and any secondary ones into one shared XmlSchemaSet. Validate then
 * throws on a schema error, while TryValidate returns that error, or null when the element is
 * valid.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using QuabeNix.Foundation;
using JetBrains.Annotations;

namespace QuabeNix.Foundation
{
    public sealed class XElementValidator
    {
        readonly XmlSchemaSet _schemas = new XmlSchemaSet();

        public XElementValidator(XElement primarySchema, params XElement[] secondarySchemas)
        {
            AddSchema(primarySchema);
            secondarySchemas.ForEach(AddSchema);
        }

        void AddSchema(XElement schema)
        {
            // Each schema, primary or secondary, must be non-null, so a null one stops
            // construction.
            if (schema == null) throw new ArgumentNullException("schema");

            // The schema is written out as text and read back because XmlSchemaSet loads from an
            // XmlReader.
            using (var schemaReader = new StringReader(schema.ToString()))
            using (var xmlSchemaReader = XmlReader.Create(schemaReader))
                _schemas.Add("", xmlSchemaReader);
        }

        public XmlSchemaValidationException TryValidate(XElement element)
        {
            try
            {
                // With no handler given, a schema error throws here and is caught below.
                new XDocument(element).Validate(_schemas, null);
                return null;
            }
            catch (XmlSchemaValidationException ex)
            {
                return ex;
            }
        }

        public void Validate(XElement element)
        {
            new XDocument(element).Validate(_schemas, null);
        }
    }
}

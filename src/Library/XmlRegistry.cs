/*
 * Keeps a registry-like tree in an XML document, with key paths as nested "key" elements and named
 * values as "value" elements under the last one. Load must come first, because every other method
 * uses the document and path it sets. Lookups never create elements, StoreKey builds any missing
 * keys, and each change rewrites the whole file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PELDEBEX.Library.Registry
{
    /// <summary>
    /// A registry kept in an XML file: keys (paths such as @"Software\Vendor\Product") hold named values.
    /// Every change is written to the file given to <see cref="Load"/>.
    /// </summary>
    public class XmlRegistry
    {
        private const string KeyElement = "key";
        private const string ValueElement = "value";
        private const string NameAttribute = "name";

        private string m_path;
        private XDocument m_document;

        public void Load( string path )
        {
            m_path = path;
            // A missing file starts with an empty "registry" root, which is first written on the
            // first change.
            m_document = File.Exists( path ) ? XDocument.Load( path ) : new XDocument( new XElement( "registry" ) );
        }

        public string LoadKey( string key, string name )
        {
            XElement value = FindChild( FindKey( key, false ), ValueElement, name );
            return value == null ? null : value.Value;
        }

        public void StoreKey( string key, string name, string value )
        {
            XElement keyElement = FindKey( key, true );
            XElement valueElement = FindChild( keyElement, ValueElement, name );
            if( valueElement == null )
            {
                valueElement = new XElement( ValueElement, new XAttribute( NameAttribute, name ) );
                keyElement.Add( valueElement );
            }

            // A null value is stored as an empty string, so LoadKey then returns "" and gives null
            // only when the value or a key on its path is missing.
            valueElement.Value = value ?? String.Empty;
            Save();
        }

        public void StoreBool( string key, string name, bool value )
        {
            // Stored as "True" or "False".
            StoreKey( key, name, value.ToString() );
        }

        public void DeleteKey( string key )
        {
            XElement keyElement = FindKey( key, false );
            if( keyElement == null )
                return;

            // Removes the key with all its subkeys and values, while a missing key changes nothing
            // and skips the save.
            keyElement.Remove();
            Save();
        }

        private XElement FindKey( string key, bool create )
        {
            XElement current = m_document.Root;
            // Parts are split on backslashes and empty ones are dropped, so @"\Software\\X" and
            // @"Software\X" reach the same element, and an empty path gives the root itself.
            foreach( string part in key.Split( new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries ) )
            {
                XElement child = FindChild( current, KeyElement, part );
                if( child == null )
                {
                    if( !create )
                        return null;

                    child = new XElement( KeyElement, new XAttribute( NameAttribute, part ) );
                    current.Add( child );
                }

                current = child;
            }

            return current;
        }

        private static XElement FindChild( XElement parent, string elementName, string name )
        {
            if( parent == null )
                return null;

            // Names match ordinally without regard to case, and among duplicates the first one
            // wins.
            return parent.Elements( elementName ).FirstOrDefault( e => String.Equals( (string)e.Attribute( NameAttribute ), name, StringComparison.OrdinalIgnoreCase ) );
        }

        private void Save()
        {
            m_document.Save( m_path );
        }
    }
}

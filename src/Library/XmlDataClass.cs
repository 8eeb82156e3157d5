/*
 * Turns XML text or an XML file into an object of type T with XmlSerializer, building a new
 * serializer on each call and closing the reader or stream afterwards.
 */
using System.IO;
using System.Xml.Serialization;

namespace PELDEBEX.Library.XML
{
    public static class XmlDataClass
    {
        public static T FromXml< T >( string xml )
        {
            using( StringReader reader = new StringReader( xml ) )
                return (T)new XmlSerializer( typeof( T ) ).Deserialize( reader );
        }

        public static T FromXmlFile< T >( string path )
        {
            using( FileStream stream = File.OpenRead( path ) )
                return (T)new XmlSerializer( typeof( T ) ).Deserialize( stream );
        }
    }
}

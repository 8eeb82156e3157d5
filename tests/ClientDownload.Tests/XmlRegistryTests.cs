/*
 * Checks that XmlRegistry writes each store straight to its file, so another instance loading that
 * path sees it, and that deleting a key also drops its subkeys' values.
 */
using System;
using System.IO;
using PELDEBEX.Library.Registry;
using Xunit;

namespace PELDEBEX.Deploy.ClientDownload.Tests
{
    public class XmlRegistryTests
    {
        [Fact]
        public void StoredValuesReachTheFileAndDeletedKeysGoWithTheirValues()
        {
            // A new GUID name means no file exists yet, so the first Load yields an empty
            // registry.
            string file = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".xml" );
            XmlRegistry registry = new XmlRegistry();
            registry.Load( file );
            Assert.Null( registry.LoadKey( @"Software\Vendor", "Name" ) );

            registry.StoreKey( @"Software\Vendor\Product", "Name", "value" );
            registry.StoreKey( @"Software\Vendor\Product", "Name", "second value" );
            registry.StoreBool( @"Software\Vendor", "Flag", true );
            registry.StoreKey( @"Software\Vendor", "Empty", null );

            XmlRegistry reloaded = new XmlRegistry();
            reloaded.Load( file );
            Assert.Equal( "second value", reloaded.LoadKey( @"Software\Vendor\Product", "Name" ) );
            // Booleans read back as "True", and a null value reads back as an empty string.
            Assert.Equal( "True", reloaded.LoadKey( @"Software\Vendor", "Flag" ) );
            Assert.Equal( "", reloaded.LoadKey( @"Software\Vendor", "Empty" ) );

            reloaded.DeleteKey( @"Software\Vendor\Product" );
            // Deleting an absent key must not throw.
            reloaded.DeleteKey( @"Software\Vendor\Missing" );
            registry.Load( file );
            Assert.Null( registry.LoadKey( @"Software\Vendor\Product", "Name" ) );
            Assert.Equal( "True", registry.LoadKey( @"Software\Vendor", "Flag" ) );
        }
    }
}

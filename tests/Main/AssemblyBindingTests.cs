/*
 * Reads the runtime assembly-binding XML stored as a string resource in the main assembly, and
 * checks that each of its three redirects names the version and public key token of the DLL
 * deployed next to the test binaries.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using Calvarex.Drawer.Main;
using Xunit;

namespace Drawer.Tests.Main
{
    public class AssemblyBindingTests
    {
        [Fact]
        public void RedirectsPointToTheShippedAssemblies()
        {
            var xml = new ResourceManager("Calvarex.Drawer.Main.Properties.Resources", typeof(LicenceOptions).Assembly).GetString("AssemblyBinding");
            XNamespace asm = "urn:schemas-microsoft-com:asm.v1";
            var root = XElement.Parse(xml);
            Assert.Equal("runtime", root.Name.LocalName);
            // The elements sit in the asm.v1 namespace, so every name is qualified with it; a
            // missing element ends in a null reference rather than a failed assert.
            var dependents = root.Element(asm + "assemblyBinding").Elements(asm + "dependentAssembly").ToList();
            Assert.Equal(3, dependents.Count);
            foreach (var dependent in dependents)
            {
                var identity = dependent.Element(asm + "assemblyIdentity");
                // The DLL is looked up by the identity's name plus ".dll" in the application base
                // directory.
                var shipped = AssemblyName.GetAssemblyName(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, identity.Attribute("name").Value + ".dll"));
                Assert.Equal(shipped.Version.ToString(), dependent.Element(asm + "bindingRedirect").Attribute("newVersion").Value);
                // The token is compared as lowercase hex, two digits per byte, the form the
                // configuration uses.
                Assert.Equal(string.Concat(shipped.GetPublicKeyToken().Select(b => b.ToString("x2"))), identity.Attribute("publicKeyToken").Value);
            }
        }
    }
}

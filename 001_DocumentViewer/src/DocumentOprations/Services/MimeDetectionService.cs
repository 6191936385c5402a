using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace DocumentOprations.Services
{
    /// <summary>
    /// Tells a file's kind from its content rather than its name.
    /// </summary>
    public static class MimeDetectionService
    {
        private const string XpsNamespace = "http://schemas.microsoft.com/xps/2005/06";
        private const string OxpsNamespace = "http://schemas.openxps.org/oxps/v1.0";

        /// <summary>
        /// "xps" or "oxps" for the two XPS package kinds, told apart by the XML namespace of the
        /// package's FixedDocumentSequence; an empty string for anything else, so the caller falls
        /// back to the path's extension.
        /// </summary>
        public static string DetectFileExtension(string path)
        {
            try
            {
                using (ZipArchive package = ZipFile.OpenRead(path))
                {
                    ZipArchiveEntry rels = package.GetEntry("_rels/.rels");
                    if (rels == null)
                        return string.Empty;

                    XElement relationship;
                    using (Stream stream = rels.Open())
                        relationship = XDocument.Load(stream).Root?.Elements()
                            .FirstOrDefault(r => ((string)r.Attribute("Type"))?.EndsWith("/fixedrepresentation", StringComparison.Ordinal) == true);

                    ZipArchiveEntry sequence = relationship == null
                        ? null
                        : package.GetEntry(((string)relationship.Attribute("Target")).TrimStart('/'));
                    if (sequence == null)
                        return string.Empty;

                    string ns;
                    using (Stream stream = sequence.Open())
                        ns = XDocument.Load(stream).Root?.Name.NamespaceName;

                    if (ns == XpsNamespace)
                        return "xps";
                    if (ns == OxpsNamespace)
                        return "oxps";
                    return string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}

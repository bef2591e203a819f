// Stand-in for WiX's WixToolset.Mba.Core library: the bundle data the engine writes beside the bootstrapper application.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WixToolset.Mba.Core
{
    public interface IPackageInfo
    {
        string DisplayName { get; }
    }

    public interface IBundleInfo
    {
        string Name { get; }

        IDictionary<string, IPackageInfo> Packages { get; }

        void AddRelatedBundleAsPackage(DetectRelatedBundleEventArgs e);

        void AddUpdateBundleAsPackage(SetUpdateCompleteEventArgs e);
    }

    public interface IBootstrapperApplicationData
    {
        FileInfo BADataFile { get; }

        IBundleInfo Bundle { get; }
    }

    /// <summary>
    /// Reads BootstrapperApplicationData.xml from the folder the bootstrapper application was loaded from:
    /// the bundle's DisplayName on WixBundleProperties, and each WixPackageProperties' Package and DisplayName.
    /// </summary>
    public class BootstrapperApplicationData : IBootstrapperApplicationData
    {
        public const string DefaultFileName = "BootstrapperApplicationData.xml";

        public BootstrapperApplicationData()
        {
            // Only the bundle DisplayName and each package's Package and DisplayName are read
            // here; the library reads many more attributes of both elements.
            BADataFile = new FileInfo(Path.Combine(Path.GetDirectoryName(typeof(BootstrapperApplicationData).Assembly.Location), DefaultFileName));
            XElement root = XDocument.Load(BADataFile.FullName).Root;
            Bundle = new BundleInfo(
                (string)root.Element("WixBundleProperties")?.Attribute("DisplayName"),
                root.Elements("WixPackageProperties").ToDictionary(p => (string)p.Attribute("Package"), p => (IPackageInfo)new PackageInfo((string)p.Attribute("DisplayName"))));
        }

        public FileInfo BADataFile { get; }

        public IBundleInfo Bundle { get; }
    }

    internal class BundleInfo : IBundleInfo
    {
        public BundleInfo(string name, IDictionary<string, IPackageInfo> packages)
        {
            Name = name;
            Packages = packages;
        }

        public string Name { get; }

        public IDictionary<string, IPackageInfo> Packages { get; }

        public void AddRelatedBundleAsPackage(DetectRelatedBundleEventArgs e)
        {
            Packages.Add(e.ProductCode, new PackageInfo(e.ProductCode));
        }

        public void AddUpdateBundleAsPackage(SetUpdateCompleteEventArgs e)
        {
            Packages.Add(e.NewPackageId, new PackageInfo(e.NewPackageId));
        }
    }

    /// <summary>
    /// Only a display name is kept; the library's package info also carries the package id, type
    /// and other details.
    /// </summary>
    internal class PackageInfo : IPackageInfo
    {
        public PackageInfo(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }
}

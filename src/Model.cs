/*
 * Reads the bundle's settings from the Burn engine and manifest once, in the constructor, and
 * keeps them with a feature list that the views and view model share. After the engine variables
 * are read, the constructor calls ParseSuppliedFeatures, which reads a semicolon-separated text
 * file beside the BA data file and fills m_Features through AddFeature. The product type read from
 * the engine decides which registry keys and which default install folder the later members give.
 * The registry properties build their paths from the shared CustomUI.Model instance. FeatureData
 * holds one parsed feature and sorts fixed features ahead of changeable ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Resources;
using System.Windows;
using Microsoft.Win32;
using WixToolset.Mba.Core;

namespace InstallerBootstrapperApplication
{
    /// <summary>
    /// The product a bundle installs, as its numeric ProductType variable gives it.
    /// </summary>
    public enum eProductType
    {
        Tortenia = 0,
        NLS = 1,
        VaultAdmin = 2
    }

    /// <summary>
    /// Stores package specific information available for features
    /// </summary>
    public class FeatureData : IComparable<FeatureData>
    {
        /// <summary>
        /// Checked and Changable both start true, so a feature line with no fourth field stays
        /// changeable.
        /// </summary>
        public FeatureData(string FeatureID)
        {
            this.FeatureID = FeatureID;
            Title = string.Empty;
            Description = string.Empty;
            Checked = true;
            Changable = true;
        }

        public string FeatureID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Checked { get; set; }
        public bool Changable { get; set; }

        /// <summary>
        /// Features with the same Changable value are ordered by Title, and a fixed feature sorts
        /// before a changeable one. For example, a fixed "Zeta" against a changeable "Alpha" gives
        /// -1, so "Zeta" comes first.
        /// </summary>
        public int CompareTo(FeatureData other)
        {
            if ((Changable && other.Changable) || (!Changable && !other.Changable))
            {
                return Title.CompareTo(other.Title);
            }
            else if (!Changable && other.Changable)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }

    /// <summary>
    /// Stores data needed to be shared between views and ViewModel
    /// </summary>
    public class Model
    {
        /// <summary>
        /// The order matters: m_Manifest, m_Engine, m_Product and m_Features must all be set before
        /// ParseSuppliedFeatures runs. That method builds the file path from m_Product and adds
        /// entries into m_Features.
        /// </summary>
        public Model(CustomUI bootstrapper)
        {
            m_Manifest = bootstrapper.Manifest;
            m_Bootstrapper = bootstrapper;
            m_Command = bootstrapper.Command;
            m_Engine = bootstrapper.Engine;
            m_Telemetry = new List<KeyValuePair<string, string>>();

            m_BundleName = m_Manifest.Bundle.Name;
            m_Product = m_Engine.GetVariableString(BurnBundleProductName);
            m_Version = m_Engine.GetVariableVersion(BurnBundleVersionVariable);
            m_MajorVersion = m_Engine.GetVariableVersion(BurnBundleMajorMinorVersionVariable);
            m_PatchNumber = m_Engine.GetVariableVersion(BurnBundlePatchNumberVariable);
            m_BuildNumber = m_Engine.GetVariableVersion(BurnBundleBuildNumberVariable);
            // The numeric variable is cast straight to the enum. A number outside 0 to 2 gives a
            // value that no branch below matches, so the registry properties return null and the
            // default folder is empty.
            m_ProductType = (eProductType)m_Engine.GetVariableNumeric(BurnBundleProductTypeVariable);

            m_ResourceManager = new ResourceManager("Strings", typeof(Model).Assembly);
            m_Features = new Dictionary<string, FeatureData>();
            // If the features file is missing or empty, this leaves m_Features as an empty
            // dictionary.
            ParseSuppliedFeatures();
        }
        #region Constants
        private const string BurnBundleVersionVariable = "WixBundleVersion";

        private const string BurnBundleLayoutDirectoryVariable = "WixBundleLayoutDirectory";
        private const string BurnBundleProductName = "ProductNameNoVer";

        private const string BurnBundleMajorMinorVersionVariable = "ProductMajorMinorVersion";
        private const string BurnBundlePatchNumberVariable = "ProductPatchNumber";
        private const string BurnBundleBuildNumberVariable = "ProductBuildNumber";
        private const string BurnBundleProductTypeVariable = "ProductType";
        #endregion
        #region Bootstrapper Data
        /// <summary>
        /// provides access to data the BA can display about the bundle
        /// </summary>
        public IBootstrapperApplicationData m_Manifest { get; }
        /// <summary>
        /// To be used when creating an engine on a new thread
        /// </summary>
        public IDefaultBootstrapperApplication m_Bootstrapper { get; }
        /// <summary>
        /// Stores information on BA application such as arguments
        /// </summary>
        public IBootstrapperCommand m_Command { get; }
        /// <summary>
        /// Provides access the bootstrapped thread to associate with bundle engine
        /// </summary>
        public IEngine m_Engine { get; }
        #endregion
        public List<KeyValuePair<string, string>> m_Telemetry { get; private set; }
        public int m_Result { get; set; }
        public string? m_BundleName { get; set; }
        public string? m_Product { get; set; }
        public string? m_Version { get; set; }
        public string? m_MajorVersion { get; set; }
        public string? m_PatchNumber { get; set; }
        public string? m_BuildNumber { get; set; }
        public string? m_ProductSearchVersion { get; set; }
        public eProductType m_ProductType { get; set; }
        public LaunchAction m_PlannedAction { get; set; }
        public ResourceManager? m_ResourceManager { get; }

        public Dictionary<string, FeatureData>? m_Features { get; set; }

        /// <summary>
        /// Returns null when the engine has no such variable. The setter stores the value with
        /// formatted set to false, so the string is kept as given.
        /// </summary>
        public string? m_LayoutDirectory
        {
            get
            {
                if (!m_Engine.ContainsVariable(BurnBundleLayoutDirectoryVariable))
                    return null;
                else
                    return m_Engine.GetVariableString(BurnBundleLayoutDirectoryVariable);
            }
            set
            {
                m_Engine.SetVariableString(BurnBundleLayoutDirectoryVariable, value, false);
            }
        }

        /// <summary>
        /// Opens a read-only key under HKEY_LOCAL_MACHINE in the 64-bit registry view. OpenSubKey
        /// returns null when the key does not exist. The caller owns the returned key and should
        /// dispose it.
        /// </summary>
        public RegistryKey? m_InstallerRegistry64
        {
            get
            {
                if (m_ProductType == eProductType.Tortenia)
                {
                    // The product name is used as the parent key and again joined to the version
                    // with no separator, e.g. product "App" and version "21.0" give
                    // SOFTWARE\App\App21.0.
                    return Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + CustomUI.Model.m_Product + "\\" + CustomUI.Model.m_Product + CustomUI.Model.m_MajorVersion, false);
                }
                else if (m_ProductType == eProductType.NLS)
                {
                    return Registry.LocalMachine.OpenSubKey("SOFTWARE\\Tortenia\\License\\NLS\\" + CustomUI.Model.m_MajorVersion, false);
                }
                else if (m_ProductType == eProductType.VaultAdmin)
                {
                    return Registry.LocalMachine.OpenSubKey("SOFTWARE\\Tortenia\\VaultAdmin\\" + CustomUI.Model.m_MajorVersion, false);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Opens the same keys as m_InstallerRegistry64, but under Wow6432Node, where 32-bit
        /// programs on 64-bit Windows keep their HKLM\SOFTWARE entries.
        /// </summary>
        public RegistryKey? m_InstallerRegistry32
        {
            get
            {
                if (m_ProductType == eProductType.Tortenia)
                {
                    return Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\" + CustomUI.Model.m_Product + "\\" + CustomUI.Model.m_Product + CustomUI.Model.m_MajorVersion, false);
                }
                else if (m_ProductType == eProductType.NLS)
                {
                    return Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Tortenia\\License\\NLS\\" + CustomUI.Model.m_MajorVersion, false);
                }
                else if (m_ProductType == eProductType.VaultAdmin)
                {
                    return Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Tortenia\\VaultAdmin\\" + CustomUI.Model.m_MajorVersion, false);
                }
                else
                    return null;
            }
        }

        public HttpWebRequest CreateWebRequest(string uri)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            // The product name and version are joined with no separator, e.g. "App" and "1.2.3"
            // give the User-Agent "App1.2.3".
            request.UserAgent = $"{m_Product}{m_Version}";
            return request;
        }

        // Helper method to get display name from package id
        public string GetPackageName(string PackageID)
        {
            // Falls back to the package ID itself when the manifest has no package with that ID.
            return m_Manifest.Bundle.Packages.TryGetValue(PackageID, out IPackageInfo pack) ? pack.DisplayName : PackageID;
        }

        /// <summary>
        /// InstallPath only matters for product type 0. True gives a Program Files folder, and
        /// false gives a folder under the user's Documents. The other types ignore it.
        /// </summary>
        public string GetProductDefaultInstallFolder(bool InstallPath)
        {
            string strFolder = string.Empty;
            if (m_ProductType == eProductType.Tortenia)
            {
                if (InstallPath)
                {
                    // Install folder - generally Program Files - Tortenia 21.0
                    strFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), string.Format("Tortenia {0}", m_MajorVersion));
                }
                else
                {
                    // Unlike the Program Files name, this folder name has no space before the
                    // version, e.g. "Tortenia21.0".
                    strFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), string.Format("Tortenia{0}", m_MajorVersion));
                }
            }
            else if (m_ProductType == eProductType.NLS)
            {
                strFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), string.Format("Tortenia License Server {0}", m_MajorVersion));
            }
            else if (m_ProductType == eProductType.VaultAdmin)
            {
                strFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), string.Format("Tortenia Vault Admin {0}", m_MajorVersion));
            }
            // An unknown product type returns an empty string.
            return strFolder;
        }

        public void ParseSuppliedFeatures()
        {
            // Looks for "<product>MsiFeatures.txt" in the same directory as the BA data file. A
            // product named "App" reads AppMsiFeatures.txt.
            string strFullFilePath = string.Format("{0}\\{1}MsiFeatures.txt", m_Manifest.BADataFile.DirectoryName, m_Product);
            if (File.Exists(strFullFilePath))
            {
                string strFile = File.ReadAllText(strFullFilePath);
                if (strFile != string.Empty)
                {
                    int indexL = -1;
                    // Each ';' closes one entry. For example, "F1#Core#Main#false;F2#Docs" gives
                    // entry "F1#Core#Main#false" here, and the trailing "F2#Docs" is handled after
                    // the loop. A trailing ';' leaves an empty remainder, which is skipped.
                    while ((indexL = strFile.IndexOf(';')) > -1)
                    {
                        string strFeature = strFile.Substring(0, indexL);
                        strFile = strFile.Substring(indexL + 1);
                        AddFeature(strFeature);
                    }
                    // Text after the last ';', such as a line break, still reaches AddFeature. It
                    // is dropped there if it has no '#'.
                    if (strFile != string.Empty)
                    {
                        AddFeature(strFile);
                    }
                }
            }
        }

        /// <summary>
        /// Parses one entry of the form ID#Title#Description#Changable, and only the ID and title
        /// are required. An entry with no '#' is ignored. Each field is trimmed, so spaces and line
        /// breaks around the separators do not matter.
        /// </summary>
        private void AddFeature(string strFeature)
        {
            int indexL = strFeature.IndexOf('#');
            if (indexL > -1)
            {
                bool bChangable = true;
                string strDescription = string.Empty;
                string strChangable = string.Empty;
                string strTitle = string.Empty;
                string strFeatureID = strFeature.Substring(0, indexL);
                strFeatureID = strFeatureID.Trim();

                strFeature = strFeature.Substring(indexL + 1);
                indexL = strFeature.IndexOf('#');
                if (indexL > -1)
                {
                    strTitle = strFeature.Substring(0, indexL);
                    strTitle = strTitle.Trim();
                    strFeature = strFeature.Substring(indexL + 1);
                    indexL = strFeature.IndexOf('#');
                    if (indexL > -1)
                    {
                        strDescription = strFeature.Substring(0, indexL);
                        strDescription = strDescription.Trim();
                        // The fourth field is everything after the third '#'. It must parse as a
                        // bool.
                        strChangable = strFeature.Substring(indexL + 1);
                        strChangable = strChangable.Trim();
                    }
                    else
                    {
                        strDescription = strFeature;
                        strDescription = strDescription.Trim();
                    }
                }
                else
                {
                    // With only one '#', everything after it becomes the title and the description
                    // stays empty. For example, "F2#Docs" gives title "Docs" and a changeable
                    // feature.
                    strTitle = strFeature;
                    strTitle = strTitle.Trim();
                }
                if (strChangable != string.Empty)
                {
                    // bool.Parse accepts "true" or "false" in any case and throws FormatException
                    // for other text, so one bad entry stops parsing and the constructor fails.
                    bChangable = bool.Parse(strChangable);
                }
                FeatureData NewFeature = new FeatureData(strFeatureID);
                NewFeature.Title = strTitle;
                NewFeature.Description = strDescription;
                NewFeature.Changable = bChangable;

                // Dictionary.Add throws ArgumentException if the file repeats a feature ID.
                m_Features.Add(strFeatureID, NewFeature);
            }
        }
    }
}

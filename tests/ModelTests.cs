/*
 * Builds the installer's model the same way the host does and checks what it derives from its
 * inputs. Each test writes the bundle XML and a features file into the folder the data reader
 * looks in, then parses a quiet command line into an engine. It looks up the factory type named by
 * the assembly attribute, asks it for the bootstrapper application and wraps that in a Model.
 * Every call rewrites both files in the same shared folder, so each model sees only the latest
 * inputs. The tests cover features-file parsing and sorting, default folders by product type,
 * package names and layout planning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Burn;
using InstallerBootstrapperApplication;
using WixToolset.Mba.Core;
using Xunit;

namespace InstallerBootstrapperApplication.Tests
{
    /// <summary>
    /// The model as CustomUI.Run makes it, on bundle data written beside the bootstrapper application.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// The folder of the assembly holding BootstrapperApplicationData is where the stub reader
        /// looks for its XML, so files written here are the ones it loads.
        /// </summary>
        private static readonly string Folder = Path.GetDirectoryName(typeof(BootstrapperApplicationData).Assembly.Location);

        /// <summary>
        /// The stub reads only the bundle DisplayName and the package's Package and DisplayName, so
        /// MainMsi maps to "Main program"; Id and Payload are ignored.
        /// </summary>
        private const string BundleData =
            "<BootstrapperApplicationData>" +
            "<WixBundleProperties DisplayName='Test bundle' Id='{00000000-0000-0000-0000-000000000001}' />" +
            "<WixPackageProperties Package='MainMsi' DisplayName='Main program' Payload='Main.msi' />" +
            "</BootstrapperApplicationData>";

        /// <summary>
        /// Joins the program as the host does: the engine and its command, the factory the assembly
        /// names, its Create, then the model Run makes.
        /// </summary>
        private static Model CreateModel(string features, string productType = "0", string action = "-install")
        {
            // Both files are written before the engine and model are built, and each call
            // overwrites the previous test's copies.
            File.WriteAllText(Path.Combine(Folder, BootstrapperApplicationData.DefaultFileName), BundleData);
            File.WriteAllText(Path.Combine(Folder, "TestProductMsiFeatures.txt"), features);

            var engine = new Engine(Folder);
            var command = engine.ParseCommandLine(new[] { action, "-quiet", "ProductNameNoVer=TestProduct", "ProductMajorMinorVersion=21.0", "ProductType=" + productType });
            var attribute = typeof(CustomUIFactory).Assembly.GetCustomAttribute<BootstrapperApplicationFactoryAttribute>();
            // Activator.CreateInstance needs a public parameterless constructor on the factory
            // type, or it throws MissingMethodException.
            var factory = (BaseBootstrapperApplicationFactory)Activator.CreateInstance(attribute.BootstrapperApplicationFactoryType);
            // The cast throws InvalidCastException if the factory returns any application other
            // than CustomUI.
            return new Model((CustomUI)factory.CreateBootstrapperApplication(engine, command));
        }

        [Fact]
        public void FeaturesFileFillsTheFeatures()
        {
            // The expected values show the format: entries split on ';', fields on '#' with spaces
            // trimmed; "stray", having no '#', yields no feature; a missing description gives
            // empty, a missing flag gives true, and "TRUE" counts as true.
            Model model = CreateModel("A # Alpha # First one # false;\n stray \n;B#Beta;C#Gamma#Third#TRUE");

            Assert.Equal(new[] { "A", "B", "C" }, model.m_Features.Keys.OrderBy(id => id));
            FeatureData a = model.m_Features["A"];
            Assert.Equal(("Alpha", "First one", false), (a.Title, a.Description, a.Changable));
            FeatureData b = model.m_Features["B"];
            Assert.Equal(("Beta", string.Empty, true), (b.Title, b.Description, b.Changable));
            Assert.True(model.m_Features["C"].Changable);
        }

        [Fact]
        public void FeaturesFileRejectsABadFlagAndARepeatedId()
        {
            // "yes" is not accepted as a flag, and a repeated id is expected to throw
            // ArgumentException, not to replace or skip the first entry.
            Assert.Throws<FormatException>(() => CreateModel("A#Alpha#First#yes"));
            Assert.Throws<ArgumentException>(() => CreateModel("A#Alpha;A#Again"));
        }

        [Fact]
        public void FixedFeaturesComeFirstThenByTitle()
        {
            Model model = CreateModel("1#Beta#x#true;2#Zeta#x#false;3#Alpha#x#true;4#Gamma#x#false");

            List<FeatureData> sorted = model.m_Features.Values.ToList();
            sorted.Sort();

            // Non-changeable features come first: Gamma and Zeta (flag false) sorted by title,
            // then Alpha and Beta (flag true).
            Assert.Equal(new[] { "Gamma", "Zeta", "Alpha", "Beta" }, sorted.Select(feature => feature.Title));
        }

        [Theory]
        [InlineData("0", "Tortenia 21.0", Environment.SpecialFolder.Personal, "Tortenia21.0")]
        [InlineData("1", "Tortenia License Server 21.0", Environment.SpecialFolder.ProgramFiles, "Tortenia License Server 21.0")]
        [InlineData("2", "Tortenia Vault Admin 21.0", Environment.SpecialFolder.ProgramFiles, "Tortenia Vault Admin 21.0")]
        [InlineData("7", null, Environment.SpecialFolder.ProgramFiles, null)]
        public void DefaultFoldersFollowTheProductType(string productType, string installFolder, Environment.SpecialFolder dataRoot, string dataFolder)
        {
            // Type 7 stands for an unrecognised product type, which is expected to give empty
            // strings for both folders; its dataRoot is then unused.
            Model model = CreateModel(string.Empty, productType);

            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // True asks for the install folder, which is always under Program Files; false asks
            // for the data folder, whose root and name depend on the type.
            Assert.Equal(installFolder == null ? string.Empty : Path.Combine(programFiles, installFolder), model.GetProductDefaultInstallFolder(true));
            Assert.Equal(dataFolder == null ? string.Empty : Path.Combine(Environment.GetFolderPath(dataRoot), dataFolder), model.GetProductDefaultInstallFolder(false));
        }

        [Fact]
        public void PackageNameComesFromTheBundleData()
        {
            Model model = CreateModel(string.Empty);

            Assert.Equal("Main program", model.GetPackageName("MainMsi"));
            // An id the bundle data does not list falls back to the id itself.
            Assert.Equal("OtherMsi", model.GetPackageName("OtherMsi"));
        }

        [Fact]
        public void LayoutWithNoFolderPlansIntoTheCurrentFolder()
        {
            Model model = CreateModel(string.Empty, action: "-layout");
            ((Engine)model.m_Engine).Application = (IBootstrapperApplication)model.m_Bootstrapper;
            // The property is static, so SetValue gets a null target; this lets the argument-free
            // PlanLayout call below work on this model.
            typeof(CustomUI).GetProperty(nameof(CustomUI.Model)).SetValue(null, model);
            var planned = new ManualResetEventSlim();
            model.m_Bootstrapper.PlanComplete += (sender, e) => planned.Set();

            CustomUI.PlanLayout();

            // The ten-second wait passes whether planning completes inside PlanLayout or later on
            // another thread, and fails rather than hangs if PlanComplete never fires.
            Assert.True(planned.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(LaunchAction.Layout, model.m_PlannedAction);
            // The command gave no layout directory, so the current working directory is expected
            // to be used.
            Assert.Equal(Directory.GetCurrentDirectory(), model.m_LayoutDirectory);
        }
    }
}
